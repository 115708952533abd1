/*
 * Drives a skydiving fall on a Rigidbody: velocity is damped toward a steady downward speed of
 * minVel, h and v add sideways, dive or brake forces in FixedUpdate, and the first trigger contact
 * turns the body upright, switches the camera to running, enables jCharacterMovement and disables
 * this component.
 */
using UnityEngine;
using System.Collections;

public class TempSDMove : MonoBehaviour
{
    #region Public Variables
    public float aclforce = 50;
    public float minVel = 100;
    public float terminalVel = 200;
    public float dragMod = 1.2f;
    public float dampTime = 1f;
    #endregion

    #region Private Components
    private float brakeDrag = 0;
    private float myDrag = 0;
    private Rigidbody m_RB;
    private tk2dAnimatedSprite m_Anim;

    private float h = 0;
    private float v = 0;

    private bool bHit;

    private Vector3 m_MinVel = -Vector3.up;
    private Vector3 vel = Vector3.zero;
    #endregion

    void Awake()
    {
        m_RB = GetComponent<Rigidbody>();
        m_Anim = GetComponent<tk2dAnimatedSprite>();
    }

    void Start()
    {
        m_RB.velocity = CalcDownForce();
        CalcDrag();
    }

    void OnEnable()
    {
        // OnEnable runs after Awake, so m_Anim is already cached here.
        m_Anim.Play("SkydiveSlow");
    }

    void Update()
    {
        CalcDrag();
        // Called for its side effect of refreshing m_MinVel from minVel, so inspector changes
        // apply while running.
        CalcDownForce();
    }

    void FixedUpdate()
    {

        if(h != 0)
        {
            m_RB.AddForce(Vector3.right * h * aclforce);
        }

        // Diving pushes down and forward at half strength; braking uses the higher brakeDrag and
        // pushes backward at 30 percent.
        if (v > 0)
        {
            m_RB.drag = myDrag;
            m_RB.AddForce(new Vector3(0, -v, v * 0.5f) * aclforce);
        }
        else if (v < 0)
        {
            m_RB.drag = brakeDrag;
           m_RB.AddForce(new Vector3(0, 0, v) * 0.3f * aclforce);
           m_RB.velocity = Vector3.SmoothDamp(m_RB.velocity, m_MinVel, ref vel, dampTime);
        }
        else
        {
            m_RB.drag = myDrag;
            m_RB.velocity = Vector3.SmoothDamp(m_RB.velocity, m_MinVel, ref vel, dampTime);
        }
    }

    void OnTriggerEnter()
    {
        // bHit lets only the first trigger contact start the transition.
        if (!bHit)
        {
            bHit = true;
            m_Anim.Play("SdTrans1");
            StartCoroutine(HitDragon());
        }
    }


    #region Functions/Enumerator

    IEnumerator HitDragon()
    {
        float transTime = 0;

        
        Quaternion startRot = transform.rotation;
        while(transTime < 1.4f)
        {
            transTime += Time.deltaTime;
            float lerp = transTime / 1.4f;

            transform.rotation = Quaternion.Lerp(startRot, Quaternion.identity, lerp);
            yield return null;
        }

        yield return new WaitForSeconds(1f);

        CameraManager.instance.ChangeCamState(CameraState.RUNNING);
        GetComponent<jCharacterMovement>().enabled = true;
        this.enabled = false;
    }

    private void CalcDrag()
    {
        // Example: aclforce 50, mass 1 and terminalVel 200 give a 0.25; with a 0.02 fixed step,
        // myDrag is 0.25 / 1.005 ≈ 0.249 and brakeDrag is about 0.299.
        float a = aclforce / (m_RB.mass * terminalVel); // Acceleration divided by maximum velocity
        myDrag = a / (a * Time.fixedDeltaTime + 1); // line graph forumula 1/(ax + 1);

        brakeDrag = myDrag * dragMod;
    }

    private Vector3 CalcDownForce()
    {
       return m_MinVel = -Vector3.up * minVel; // 250 too much
    }
    #endregion
}
