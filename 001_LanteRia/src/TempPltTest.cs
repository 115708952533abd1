/*
 * Slides the sprite left at myVel and, once no camera renders it, respawns it to the right of the
 * main camera view at z 20 with a random sprite.
 */
using UnityEngine;

public class TempPltTest : MonoBehaviour {

    public tk2dSprite mySprite;

    public float myVel;

    private Camera mainCam;

	// Use this for initialization
	void Start () 
    {
        mySprite = GetComponent<tk2dSprite>();
        mainCam = Camera.main;
	}
	
	// Update is called once per frame
	void Update () 
    {
        GetComponent<Rigidbody>().velocity = Vector3.right * -myVel;
	}

    void OnBecameInvisible()
    {
        transform.position = mainCam.ScreenToWorldPoint(new Vector3(mainCam.pixelWidth*2, 300 , 80));
        transform.position = new Vector3(transform.position.x, transform.position.y, 20);
        // The integer range excludes 3, giving sprite ids 0, 1 or 2.
        mySprite.SetSprite(Random.Range(0,3));
    }

}
