/*
 * Runs a background sprite that can randomly switch itself off at start and, when looping, jumps
 * from past the camera's left edge to just past its right edge. Start fills any unassigned
 * references from the tagged root, the camera manager and its own sprite, then caches the sprite
 * bounds that FixedUpdate uses.
 */
using UnityEngine;

public class BGObject : MonoBehaviour
{

    // PUBLIC VARIABLES:
    //for moving the BG object
    public Transform BGRoot;
    public Camera BGCam;
    public tk2dBaseSprite MySprite;

    public bool bLooping;
    public bool chance50;

    // PRIVATE VARIABLES:
    //for moving the BG object
    Vector3 screenVec;

    Vector3 startPos;

    Bounds spriteBounds;

    // CLASS FUNCTIONS:
    void Awake()
    {
        startPos = transform.localPosition;
    }

    // Use this for initialization
    void Start()
    {
        if (chance50)
        {
            // Random.value lies in 0..1, so about half of the instances deactivate and skip the
            // rest of setup.
            bool active = Random.value <= 0.5f;
            gameObject.SetActive(active);
            if (!active) { return; }
        }

        if (BGRoot == null)
        {
            BGRoot = GameObject.FindGameObjectWithTag("BGObjRoot").transform;
        }
        if (BGCam == null)
        {
            BGCam = CameraManager.instance._camera;
        }
        if (MySprite == null)
        {
            MySprite = GetComponent<tk2dSprite>();
        }
        spriteBounds = MySprite.GetBounds();
        screenVec = BGCam.WorldToScreenPoint(this.transform.position);
    }

    // FixedUpdate:
    void FixedUpdate()
    {
        if (!bLooping)
        {
            return;
        }

        // Half the view width at the sprite's depth: distance times tan(half vertical FOV) times
        // aspect. Adding the sprite's half-width lets the whole sprite leave the screen first.
        float hypotenuseToCamEdge = (this.transform.position.z - BGCam.transform.position.z) * Mathf.Tan(BGCam.fieldOfView / 2 * Mathf.Deg2Rad) * BGCam.aspect + spriteBounds.extents.x;

        //trim to 25% extra, so it doesn't actually touch
        hypotenuseToCamEdge *= 1.25f;


        if (this.transform.position.x < BGCam.transform.position.x - hypotenuseToCamEdge)
        {
            screenVec = BGCam.WorldToScreenPoint(this.transform.position);
            // Re-enters on the right at the same distance from the camera centre and keeps z; y
            // comes from converting the current position to screen space and back.
            this.transform.position = new Vector3(BGCam.transform.position.x + hypotenuseToCamEdge, BGCam.ScreenToWorldPoint(screenVec).y, this.transform.position.z);
        }
    }

    /// <summary>
    /// Restores the local position recorded in Awake.
    /// </summary>
    public void ResetPos() { transform.localPosition = startPos; }
}
