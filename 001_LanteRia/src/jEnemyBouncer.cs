/*
 * Makes a rigid body hop off any object tagged GroundItem. A collision sets a short 0.1-second
 * window; during each physics step inside it the body is aligned to the ground object's rotation
 * and given a velocity of BounceHeight along that object's up direction. Outside the window a
 * custom downward force pulls it back and it spins at a rate set by the last bounce.
 */
using UnityEngine;

public class jEnemyBouncer : MonoBehaviour {
    private Rigidbody m_MyRigidbody;
    public float BounceHeight = 10.0f;
    public float GravityStrength = -170f;
    private Vector3 LastForward = new Vector3(0, -1 * 140, 0);
    private bool bIsOnGround;
    private float GroundCheckTime;
    private float RotationAngle;
    private float RotationSpeed;
    private jSpawnableItem m_pSI;

    private Transform LastHitObjectTransform;

	void Awake () {
        m_MyRigidbody = GetComponent<Rigidbody>();
        m_pSI = GetComponent<jSpawnableItem>();
        m_MyRigidbody.velocity = new Vector3(0, 0, 0);
	}
	
	void FixedUpdate () {
       if (m_pSI.Paused)
            return;
       if (GroundCheckTime > 0.0f)
       {
           GroundCheckTime -= Time.deltaTime;
           // Example: ground whose up is (0.6, 0.8, 0) with BounceHeight 10 gives a velocity of
           // (6, 8, 0) and a spin of -1.2 degrees per physics step.
           BounceOffGround();
       }
       else
       {
           m_MyRigidbody.AddForce(new Vector3(0, GravityStrength, 0), ForceMode.Force);
           // The angle grows by RotationSpeed once per physics step, so the spin rate depends on
           // the fixed timestep.
           RotationAngle += RotationSpeed;
           transform.rotation = Quaternion.Euler(new Vector3(0, 0, RotationAngle));
       }
        bIsOnGround = false;
	}

    void BounceOffGround()
    {
        transform.rotation = LastHitObjectTransform.rotation;
        Vector3 forward = transform.up;
        forward.Normalize();
        LastForward = forward * BounceHeight;
        RotationSpeed = -LastForward.x * 0.2f;
        m_MyRigidbody.velocity = LastForward;
    }

    void OnCollisionEnter(Collision _colInfo)
    {
        if (_colInfo.gameObject.CompareTag("GroundItem"))
        {
            // Contact only opens the window; the bounce itself happens in FixedUpdate.
            GroundCheckTime = 0.1f;
            LastHitObjectTransform = _colInfo.transform;
        }
    }
    void OnCollisionStay(Collision _colInfo)
    {
        if (m_pSI.Paused)
            return;
        if (_colInfo.gameObject.CompareTag("GroundItem"))
        {
            GroundCheckTime = 0.1f;
            LastHitObjectTransform = _colInfo.transform;
            bIsOnGround = true;
        }
    }
}
