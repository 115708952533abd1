/*
 * Two seconds after start, sets the UIPanel on this object to full opacity.
 */
using UnityEngine;
using System.Collections;

public class jFixFlashRedHax : MonoBehaviour {

	// Use this for initialization
	IEnumerator Start () {

        yield return new WaitForSeconds(2);
        GetComponent<UIPanel>().alpha = 1;
	}
}
