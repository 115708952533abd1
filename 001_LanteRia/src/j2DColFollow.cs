/*
 * Copies the position of the object tagged Player onto this object every frame; the target is
 * found once in Start.
 */
using UnityEngine;
using PathologicalGames;
using FuseSDK;
using ChatAppConstants;

public class j2DColFollow : MonoBehaviour
{
	Transform myTF;
	Transform otherTF;
	
	void Start()
	{
		myTF = transform;
		otherTF = GameObject.FindGameObjectWithTag("Player").transform;
	}
	
	void Update()
	{
		myTF.position = otherTF.position;
	}
}
