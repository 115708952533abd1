/*
 * Defines a component whose Start and Update bodies are both empty.
 */
using UnityEngine;

public class LevelSelectLoader : MonoBehaviour
{
	void Start()
	{

	}
	void Update()
	{

	}
}
