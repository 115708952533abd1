/*
 * Empty MonoBehaviour whose Start and Update do nothing.
 */
using UnityEngine;

public class jUISpawnItem : MonoBehaviour
{
	void Start()
	{
		
	}
	
	void Update()
	{
		
	}
}
