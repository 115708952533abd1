/*
 * Scrolls a tiled background with a constant Rigidbody velocity set in Start, and whenever its
 * pivot crosses the left edge of the background camera, moves it back past the right edge at
 * fLayerDist depth; with bUseCurve set, its local height follows YPosCurve over time.
 */
using UnityEngine;

public class BGScroll : MonoBehaviour
{
    public Camera BGCam;
    public tk2dBaseSprite MySprite;
    public float fLayerDist;

    public Vector2 ScrollSpeed;

    private tk2dTiledSprite myTiledSprite;

    public bool bUseCurve;
    public AnimationCurve YPosCurve = new AnimationCurve(new Keyframe(0, -1),  new Keyframe(1, 1));

    // Use this for initialization
    void Start ()
    {
        if (BGCam == null)
        {
            BGCam = GameObject.FindGameObjectWithTag("BGCam").GetComponent<Camera>();
        }

        if (MySprite == null)
        {
            MySprite = GetComponent<tk2dTiledSprite>();
        }

        myTiledSprite = (tk2dTiledSprite)MySprite;

        GetComponent<Rigidbody>().velocity = ScrollSpeed;
	}
	
	// Update is called once per frame
	void Update ()
    {

        // The offset is a quarter of the tiled width: dimensions.x 800 puts the wrapped sprite 200
        // screen pixels beyond the right edge.
        float fWidth = (0.5f * myTiledSprite.dimensions.x ) * 0.5f;
        if (BGCam.WorldToScreenPoint(transform.position).x <= 0)
        {
            transform.position = new Vector3(BGCam.ScreenToWorldPoint(new Vector3(BGCam.pixelWidth + fWidth, 0, fLayerDist)).x, transform.position.y, BGCam.transform.position.z + fLayerDist);
        }

        if (bUseCurve)
        {
            // move value
            transform.localPosition = new Vector3(transform.localPosition.x, YPosCurve.Evaluate(Time.time), transform.localPosition.z);
        }
	}
}
