/*
 * Shows tk2d's current sprite platform in this object's UILabel at startup.
 */
using UnityEngine;

using tk2dRuntime.TileMap;

public class platformDebug : MonoBehaviour
{
	// Use this for initialization
	void Start () {
		GetComponent<UILabel>().text = "Sprite Platform: " + tk2dSystem.CurrentPlatform;
	}
}
