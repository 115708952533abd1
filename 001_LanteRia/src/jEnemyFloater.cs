/*
 * Keeps a rigid-body enemy floating above its spawn point while it drifts sideways and optionally
 * chases a target along x. OnSpawned records the hover base and lifts the body; each unpaused
 * physics step runs HoverObject and then ChaseTarget, so the hover, drift and camera tilt are
 * applied before the chase force and speed caps. Collisions with objects sharing this object's tag
 * push the two apart.
 */
using UnityEngine;

public class jEnemyFloater : MonoBehaviour {

    private jSpawnableItem m_pSI;
    private Transform m_MyTransform;
    public Transform MyTransform
    {
        get { return m_MyTransform; }
        set { m_MyTransform = value; }
    }

    private Rigidbody m_MyRigidbody;
    private Vector3 StartPos;
    public float BaseSpeed = -10.0f;
    public float ConstantSpeed;
    public GameObject MagnetizedTo;
    public GameObject TargetObject;
    public float MagnetizationStrength = 1.0f;
    public float HoverForce = 200f;
    public float WiggleAmount = 5.0f;
    public float StartAltitude = 10.0f;
    public float ChasePlayerSpeed = 0;
    public float DesiredDistInFrontOfPlayer = 0;
    public float MaxChaseSpeed = 30.0f;
    public float MaxVertSpeed = 30.0f;
    public float BrotherBounceForce = 200.0f;
    public bool RotateWithCam = true;
    public bool bHoverDisabled = false;
    public bool ChasePlayerVertically = false;
    private float NewAlt;
    public float MyGravity = 0.0f;


    void Awake () {
        MyTransform = transform;
        m_MyRigidbody = GetComponent<Rigidbody>();
        m_pSI = GetComponent<jSpawnableItem>();
        // NewAlt is added on top of StartPos, which already includes StartAltitude, so by default
        // the hover target is two StartAltitudes above the spawn point.
        NewAlt = StartAltitude;
	}

    void Start()
    {
        // Default the target object to be Syd ( player character ) if not set
        if (TargetObject == null)
        {
            // Only fills in a target when none was assigned.
            TargetObject = jCharInterface.instance.gameObject;
        }
        
    }

    void OnSpawned()
    {
        // Example: spawning at y 0 with StartAltitude 10 and WiggleAmount 5 sets StartPos.y to 10,
        // places the body at 15, and HoverObject then pushes it up towards 20.
        StartPos = (MyTransform.position + new Vector3(0, StartAltitude, 0));
        MyTransform.position = StartPos + new Vector3(0, WiggleAmount, 0);
        m_MyRigidbody.velocity = new Vector3(0, 0, 0);
    }
	
    void OnCollisionEnter(Collision collision)
    {
        if (collision.collider.gameObject.tag == tag)
        {
            // awayDir points at the other object, so the negated force pushes away from it and
            // grows with the distance between their centres.
            Vector3 awayDir = collision.collider.gameObject.transform.position - MyTransform.position;
            m_MyRigidbody.AddForce(-awayDir * 150f);
        }
    }

    void FixedUpdate()
    {
        if (m_pSI.Paused)
            return;
        HoverObject();
        ChaseTarget();

	}

    void TightChaseTarget()
    {
        if (ChasePlayerSpeed != 0 && TargetObject)
        {
            // A spring-like force on x towards the target plus DesiredDistInFrontOfPlayer, with no
            // speed cap.
            float distX = MyTransform.position.x - (TargetObject.transform.position.x + DesiredDistInFrontOfPlayer);
            m_MyRigidbody.AddForce(new Vector3(-ChasePlayerSpeed * distX / 2, 0, 0), ForceMode.Force);
        }
    }

    void TightHoverObject()
    {
        if (!bHoverDisabled)
        {
            if (MyTransform.position.y < StartPos.y + NewAlt)
            {
                // Only applies while below the target height, with a force proportional to the gap
                // (25 per unit), so nothing pulls the body down when above it.
                float yDist = MyTransform.position.y - (StartPos.y + NewAlt);
                m_MyRigidbody.AddForce(new Vector3(0, -yDist * 25, 0), ForceMode.Force);
            }
        }
    }

    public void SetAlt(float newalt)
    {
        // The new altitude is measured from StartPos, not from the spawn point.
        NewAlt = newalt;
    }
    //------------------------------------------------------------
    // ChaseTarget
    // This function will apply a force to the enemy to chase after
    // the target if the ChasePlayerSpeed is not zero
    void ChaseTarget()
    {
        if (ChasePlayerSpeed != 0 && TargetObject)
        {

            // Example: 10 units ahead of the aimed-for point with ChasePlayerSpeed 4 gives a force
            // of -20 on x.
            float distX = MyTransform.position.x - (TargetObject.transform.position.x + DesiredDistInFrontOfPlayer);
            m_MyRigidbody.AddForce(new Vector3(-ChasePlayerSpeed * distX / 2, 0, 0), ForceMode.Force);
            // Limit the maximum speed
            Vector3 newVel = m_MyRigidbody.velocity;
            if (newVel.x < 0)
            {
                // Leftward motion caps the whole speed at a third of MaxChaseSpeed, 10 with the
                // default 30, while rightward motion only caps x at MaxChaseSpeed.
                if (newVel.magnitude > (MaxChaseSpeed / 3))
                {
                    newVel.Normalize();
                    newVel *= (MaxChaseSpeed / 3);
                    m_MyRigidbody.velocity = newVel;
                }
            }
            if (newVel.x > MaxChaseSpeed)
            {
                newVel.x= MaxChaseSpeed;
                m_MyRigidbody.velocity = newVel;
            }
        }
    }

    //------------------------------------------------------------
    // HoverObject
    // This function will apply a upward force to the enemy so
    // the enemy will always stay a given height above their starting
    // position
    void HoverObject()
    {
        if (!bHoverDisabled)
        {
            if (MyTransform.position.y < StartPos.y + NewAlt)
            {
                // Below the target height a fixed HoverForce lifts the body; at or above it
                // MyGravity is applied, which is zero by default.
                m_MyRigidbody.AddForce(new Vector3(0, HoverForce, 0), ForceMode.Force);
            }
            else
            {
                m_MyRigidbody.AddForce(new Vector3(0, MyGravity, 0), ForceMode.Force);
            }
        }
        if (BaseSpeed != 0)
        {
            // Pushes in BaseSpeed's direction only until the x velocity reaches BaseSpeed, so
            // faster motion the same way is left alone.
            if (BaseSpeed > 0)
            {
                if (m_MyRigidbody.velocity.x < BaseSpeed)
                    m_MyRigidbody.AddForce(new Vector3(BaseSpeed, 0, 0), ForceMode.Force);
            }
            else
            {
                if (m_MyRigidbody.velocity.x > BaseSpeed)
                    m_MyRigidbody.AddForce(new Vector3(BaseSpeed, 0, 0), ForceMode.Force);
            }
            
        }
        if (ConstantSpeed != 0)
        {
            Vector3 vel = new Vector3(ConstantSpeed, 0, 0);
            // A non-zero ConstantSpeed replaces the whole velocity, wiping out the y and z motion
            // from the hover force.
            m_MyRigidbody.velocity = vel;
        }

        if (RotateWithCam)
            MyTransform.rotation = Quaternion.Euler(0, 0, CameraManager.instance.zRot);

    }
}
