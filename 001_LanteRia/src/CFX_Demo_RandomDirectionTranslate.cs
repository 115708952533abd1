/*
 * Moves this object each frame along a random direction picked at start, optionally adding gravity
 * as extra motion.
 */
using UnityEngine;
using System;

public class CFX_Demo_RandomDirectionTranslate : MonoBehaviour
{
	public bool gravity;
	public float speed = 30;
	public Vector3 baseDir = Vector3.zero;
	public Vector3 axis = Vector3.forward;

	private Vector3 dir;

	void Start()
	{
		dir = (new Vector3(UnityEngine.Random.Range(.0f,360), UnityEngine.Random.Range(.0f,360), UnityEngine.Random.Range(.0f,360))).normalized;
		// Zeroes each component where axis is zero; the default forward axis keeps only z.
		dir.Scale(axis);
		dir += baseDir;
	}

	void Update()
	{
		transform.Translate(dir * speed * Time.deltaTime);
		if(gravity)
			transform.Translate(Physics.gravity * Time.deltaTime);
	}
}
