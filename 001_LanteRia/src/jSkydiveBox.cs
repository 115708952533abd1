/*
 * Each frame copies the main camera's rotation so the object faces the view.
 */
using UnityEngine;

public class jSkydiveBox : MonoBehaviour
{
	private void Update()
	{
		base.transform.rotation = Camera.main.transform.rotation;
	}
}
