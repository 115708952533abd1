/*
 * Opens the jaw while the spline's z angle is between 280 and 360 degrees and closes it otherwise,
 * at 40 and 50 degrees per second, clamped to 0–20 degrees.
 */
using UnityEngine;

public class mWaterHeadControl : MonoBehaviour
{
  public GameObject Jaw;
  public GameObject Spline;
  float MouthOpened;

	// Use this for initialization
	void Start ()
  {
	}
	
	// Update is called once per frame
	void Update ()
  {
    if(Spline.transform.rotation.eulerAngles.z > 280 && Spline.transform.rotation.eulerAngles.z < 360)
    {
      MouthOpened += 40f * Time.deltaTime;
    }
    else
    {
      MouthOpened -= 50 * Time.deltaTime;
    }

    if(MouthOpened < 0)
    {
      MouthOpened = 0;
    }
    if(MouthOpened > 20)
    {
      MouthOpened = 20;
    }

    Jaw.transform.localRotation = Quaternion.Euler(0, 0, MouthOpened);
  }
}
