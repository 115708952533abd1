/*
 * Walks an enemy along ground or airplane surfaces found by a downward raycast. The rigidbody
 * stays kinematic until the enemy nears the camera or is above a surface; each FixedUpdate then
 * probes below its front, and RunOnDragon uses the stored hit to tilt, snap and drive the body, or
 * it is pushed down.
 */
using UnityEngine;
using LanteRia;

public class jEnemyWalker : MonoBehaviour 
{
	public float Speed = 5f;
	public float GroundHeight = 8.6f;
	public bool onGround = false;
	private RaycastHit HitPosition;

    public Rigidbody m_MyRigidbody { get; private set; }
    private jSpawnableItem m_pSI;
    public LayerMask RayCastMask;
    public bool bDisableWalk = false;
    public bool onDragon = false;
    private bool permanentlyKinematic;
    private float distToPlayer;

    void Awake() 
    {
        m_MyRigidbody = GetComponent<Rigidbody>();
        m_pSI = GetComponent<jSpawnableItem>();

        // A body already kinematic in the prefab stays kinematic for good; any other is held
        // kinematic until FixedUpdate releases it.
        if (m_MyRigidbody.isKinematic)
        {
            permanentlyKinematic = true;
        }

		m_MyRigidbody.velocity = Vector3.zero;
		m_MyRigidbody.isKinematic = true;
	}

    private Vector3 norm;
    private Vector3 test;
    private Vector3 newFwd;
    private float DesiredAngle;
    private float diffang;
    private float DrawAngle;
    private Vector3 newpos;
    private Vector3 frontpos;
    void FixedUpdate()
    {
        if (m_pSI.Paused)
        {
            return;
        }

		if (!permanentlyKinematic && m_MyRigidbody.isKinematic)
		{
			distToPlayer = base.transform.position.x - CameraManager.instance.transform.position.x;
			// Released once a ground or airplane surface lies below at any distance, or the enemy
			// is no more than 299 units right of the camera.
			if (IHitSomething(float.MaxValue) || distToPlayer <= 299f)
			{
				m_MyRigidbody.isKinematic = false;
			}
		}

        if (bDisableWalk)
        {
            onGround = false;
            return;
        }

        if (IHitSomething(GroundHeight + 3f))
        {
            RunOnDragon();
        }
        else
        {
            transform.rotation = Quaternion.identity;
            m_MyRigidbody.AddForce(new Vector3(0f, -150f, 0f));
            return;
        }
    }

    public void RunOnDragon()
    {
        norm = HitPosition.normal;

        this.test = norm;
        // Turns the surface normal a quarter turn clockwise into a travel direction: flat ground
        // with normal (0,1,0) gives (1,0,0), walking right.
        this.test.x = norm.y;
        this.test.y = -norm.x;
        newFwd = this.test;

        DesiredAngle = -norm.x * 45f;
        diffang = DrawAngle - DesiredAngle;
        // Eases the drawn z angle toward -45 times the normal's x, closing Time.deltaTime * 17 of
        // the gap each step.
        DrawAngle -= diffang * Time.deltaTime * 17f;

        transform.rotation = Quaternion.Euler(0f, 0f, DrawAngle);
        newpos = transform.position;
        // Pulls the body toward GroundHeight below the probe: a hit 9.6 away with GroundHeight 8.6
        // moves it down 0.3 + 0.7 = 1.0.
        newpos.y -= (HitPosition.distance - GroundHeight) * 0.3f + 0.7f;
        transform.position = newpos;
        m_MyRigidbody.velocity = newFwd * Speed;
    }

    private bool IHitSomething(float DistCheck)
    {
        // Probe starts one unit up and 1.1 forward in local axes; only GroundItem or Airplane hits
        // count, and only GroundItem sets onDragon.
        frontpos = transform.position + transform.up * 1.0f + transform.right * 1.1f;

        if (Physics.Raycast(frontpos, -transform.up, out HitPosition, DistCheck, (int)RayCastMask))
        {
            onDragon = false;

            if (HitPosition.collider.CompareTag("GroundItem"))
            {
                onDragon = true;

                if (!onGround)
                {
                    onGround = true;
                }

                return true;
            }

            if (HitPosition.collider.CompareTag("Airplane"))
            {
                if (!onGround)
                {
                    onGround = true;
                }

                return true;
            }

            onGround = false;
            return false;
        }
        else
        {
            onDragon = false;
            onGround = false;
            return false;
        }
    }
}
