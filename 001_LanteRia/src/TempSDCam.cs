/*
 * Follows the character with a damped position and a look-at rotation, can sweep the field of view
 * down for an intro, and on EndSD blends into the run camera from SetRunCam, which must be called
 * first, then disables itself. vel, vel2 and vel3 are shared SmoothDamp state, reset at each
 * routine's start so no blend inherits another's speed.
 */
using UnityEngine;
using System.Collections;

public class TempSDCam : MonoBehaviour
{
    #region Public Variables
    public float PosDamping = 1f;
    public float RotDamping = 1f;

    public float fovStart = 170f;
    public float fovEnd = 90f;
    public float fovDampTime = 1f;

    public float UpdateThreshhold = 60f;

    public Vector3 followOffset;
    #endregion

    #region Private Variables
    private Vector3 m_FollowPoint;
    private Quaternion m_FinalRot;
    private Transform m_Transfrom;
    private Camera m_Cam;

    private float vel = 0;
    private Vector3 vel2 = Vector3.zero;
    private float vel3 = 0;

    private bool bUpdate;
    private bool bEnding;

    private Transform charTransform;
    private CameraManager m_RunCam;
    private Camera m_RunCamera;
    #endregion

    void Awake()
    {
        m_Transfrom = transform;
        m_Cam = GetComponent<Camera>();

        // jCharInterface.instance must already exist when this Awake runs, because Init and Update
        // read charTransform.
        charTransform = jCharInterface.instance._transform;
    }

    void Start()
    {
        Init();
    }

    void Update()
    {
        m_FollowPoint = charTransform.position + followOffset;

        m_Transfrom.position = Vector3.Lerp(m_Transfrom.position, m_FollowPoint, PosDamping * Time.deltaTime);
        m_FinalRot = Quaternion.LookRotation(charTransform.position - m_Transfrom.position);
        m_Transfrom.rotation = Quaternion.Slerp(m_Transfrom.rotation, m_FinalRot, RotDamping * Time.deltaTime);
    }
    #region Functions
    IEnumerator LerpFov(float _from, float _to, float _dampTime)
    {
        vel = 0;
        vel2 = Vector3.zero;
        vel3 = 0;

        m_Cam.fieldOfView = _from;
        // If _from is not above _to the loop never runs; otherwise it stops once within 0.001 of
        // _to.
        while(m_Cam.fieldOfView > _to + 0.001f)
        {
            m_Cam.fieldOfView = Mathf.SmoothDamp(m_Cam.fieldOfView, _to, ref vel, _dampTime);

            // Raises bUpdate once the FOV comes within UpdateThreshhold of the target; with 60 and
            // a target of 90, that is below 150.
            if (m_Cam.fieldOfView < _to + UpdateThreshhold && !bUpdate)
            {
                bUpdate = true;
            }
            yield return null;
        }
    }

    public void SetRunCam(CameraManager param1)
    {
        m_RunCam = param1;
        m_RunCamera = param1.GetComponent<Camera>();
    }

    public void Init()
    {
        vel = 0;
        vel2 = Vector3.zero;
        vel3 = 0;
        m_FollowPoint = charTransform.position + followOffset;

        m_Cam.transparencySortMode = TransparencySortMode.Orthographic;
    }

    public void CamIntro()
    {
        StartCoroutine(LerpFov(179, 90, 0.5f));
    }
    #endregion

    #region Enumerator Functions
    public IEnumerator EndSD()
    {
        bEnding = true;
        // Waits for the whole blend, so EndSD finishes only after this camera has been turned off.
        yield return StartCoroutine(MatchCam(3f));
    }

    public IEnumerator MatchCam(float _lerpTime)
    {
        float myDT = 0;
        vel = 0;
        vel2 = Vector3.zero;
        vel3 = 0;

        Vector3 startPos = m_Transfrom.position;
        Quaternion startRot = m_Transfrom.rotation;
        float startFOV = m_Cam.fieldOfView;

        // First phase: rotation slerps from its start toward the run camera's current rotation
        // while position and FOV smooth-damp toward it; coroutines resume after Update, so these
        // writes override the character follow in each frame.
        while(myDT < _lerpTime)
        {
            myDT += Time.deltaTime;
            float lerp = myDT / _lerpTime;

            m_Transfrom.rotation = Quaternion.Slerp(startRot, m_RunCam._transform.rotation, lerp);
            m_Transfrom.position = Vector3.SmoothDamp(m_Transfrom.position, m_RunCam._transform.position, ref vel2, 1f);
            m_Cam.fieldOfView = Mathf.SmoothDamp(m_Cam.fieldOfView, m_RunCamera.fieldOfView, ref vel3, 0.5f);
            yield return null;
        }

        myDT = 0;
        startPos = m_Transfrom.position;
        startFOV = m_Cam.fieldOfView;

        vel = 0;
        vel2 = Vector3.zero;
        vel3 = 0;

        float quickLerp = 3f;

        // Second phase: a 3 second linear blend from wherever the first phase stopped, with
        // rotation locked to the run camera.
        while (myDT < quickLerp)
        {
            myDT += Time.deltaTime;
            float lerp = myDT / quickLerp;

            m_Transfrom.rotation = m_RunCam._transform.rotation;
            m_Transfrom.position = Vector3.Lerp(startPos, m_RunCam._transform.position, lerp);
            m_Cam.fieldOfView = Mathf.Lerp(startFOV, m_RunCamera.fieldOfView, lerp);
            yield return null;
        }

        // Snaps exactly onto the run camera so no gap remains at handover.
        m_Transfrom.rotation = m_RunCam._transform.rotation;

        m_Transfrom.position = m_RunCam._transform.position;
        m_Cam.fieldOfView = m_RunCamera.fieldOfView;

        yield return null;

        // Disabling the component also stops Update from pulling the camera back to the character.
        m_Cam.enabled = false;
        this.enabled = false;
        yield return null;
    }
    #endregion
}
