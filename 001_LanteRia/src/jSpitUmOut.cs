/*
 * Runs a launcher that catches the player and fires them out, as a state machine in Update. In
 * WATCH the head tracks the player. A trigger entry starts the Enter animation, sets the camera
 * zoom and moves to CATCH, which waits 0.15 s. TURN then swings the head toward EndRotation for 1
 * s. SHOOTANIM sways the aim until TimeBeforeLaunch runs out or Jump is pressed. FIRE waits 0.65
 * s, launches the player along the aimed direction and returns to WATCH. From TURN until launch,
 * the player is pinned to the launcher each frame.
 */
using UnityEngine;
using DG.Tweening;

public class jSpitUmOut : MonoBehaviour
{
    public Vector2 ShootVector = new Vector2(30,10);
    public float Power=100;
    public bool AutoRotate=true;
	public float CameraDist=-50;

    public enum eRotationState {WATCH,CATCH,TURN,SHOOTANIM,FIRE,FLYING}
    bool LockAndLoad = false;
    eRotationState RotationState;
    jBaseMovement Player;

    float FiringTime;
    CameraManager FollowCam;

    public Animator MyAnimator;
    public GameObject Head;
    float LaunchDelay;

    public float TimeBeforeLaunch=12;
	// Use this for initialization
	void Start ()
	{
		FollowCam = Camera.main.GetComponent<CameraManager>();
	    MyAnimator.Play("Idle");
	    Head.transform.rotation = Quaternion.Euler(StartRotation);
        RotationState = eRotationState.WATCH;
        Player = GameObject.FindGameObjectWithTag("Player").GetComponent<jBaseMovement>();
		rewiredPlayer = Rewired.ReInput.players.GetPlayer(0);
	}

    public float RotationRange = 45; 
    public Vector3 StartRotation;
    public Vector3 EndRotation;

	private Rewired.Player rewiredPlayer;
    private float YRotation = 90;
    private bool keydown;
    private float Acceleration;
    private float FiringAngleTime;
    private float FiringAngle;
    private float TotalFiringTime = 5;

    // Update is called once per frame
    void Update () 
    {
        switch (RotationState)
	    {
            case eRotationState.WATCH:
                Vector3 NewTarget = Player.transform.position;
                // The look target is the player's position moved 20 units toward negative z.
                NewTarget.z -= 20;
                Head.transform.LookAt(NewTarget);
                Vector3 BackUpEuler = Head.transform.rotation.eulerAngles;
		        // Remaps the LookAt result onto the head's axes: pitch moves into z, yaw gains 91
		        // degrees, and x is cleared.
		        Head.transform.rotation = Quaternion.Euler(new Vector3(0, BackUpEuler.y+91, BackUpEuler.x));
	            Acceleration = 3;
	            FiringTime = 2.0f;
	            break;        
            case eRotationState.CATCH:
			    FiringTime -= Time.deltaTime;
			    if (FiringTime < 0)
			    {
			        RotationState = eRotationState.TURN;
                    FiringTime = 1;
                    Acceleration = 0;
                    FiringAngleTime = 0;
                    FiringAngleTime = 0;
			    }
			    break;        
            case eRotationState.TURN:
			    FiringTime -= Time.deltaTime;
                Acceleration += Time.deltaTime*20;
	            // The step is the largest turn in degrees per frame for RotateTowards, floored at
	            // 0.3. At FiringAngleTime 0.2 it is sin(0.84) × 7 ≈ 5.2.
	            Acceleration = Mathf.Sin(FiringAngleTime*4.2f)*7;
	            if (Acceleration < .3f) Acceleration = .3f;
                FiringAngleTime += Time.deltaTime;

                Head.transform.rotation = Quaternion.RotateTowards(Head.transform.rotation, Quaternion.Euler(EndRotation+new Vector3(0,0,0)), Acceleration);

                if (FiringTime < 0)
			    {
			        RotationState = eRotationState.SHOOTANIM;
                    FiringTime = TimeBeforeLaunch;
			    }
                Player.transform.position = transform.position;
	            break;        
            case eRotationState.SHOOTANIM:
                FiringTime -= Time.deltaTime;
                Acceleration = 4.0f;
                // The sine is scaled to degrees and divided by 90, so the sway peaks at about 0.64
                // × RotationRange (45 gives about 28.6). FiringAngleTime carries on from TURN.
                FiringAngle = RotationRange * (Mathf.Sin(FiringAngleTime* 3) * 180 / Mathf.PI) / 90;
                FiringAngleTime += Time.deltaTime;
                Head.transform.rotation = Quaternion.RotateTowards(Head.transform.rotation, Quaternion.Euler(EndRotation + new Vector3(0, 0, FiringAngle)), Acceleration);
			    if (FiringTime < 0  || rewiredPlayer.GetButton("Jump"))
			    {
			        RotationState = eRotationState.FIRE;
			        MyAnimator.Play("Exit");
			        FiringTime = .65f;
			    }
                Player.transform.position = transform.position;
                break;        
            case eRotationState.FIRE:
				// The jump count is reset on every FIRE frame, so the player can jump after
				// launch.
				Player.ResetJumpCount () ;
                FiringTime -= Time.deltaTime;
				if (FiringTime < 0)
				{
				    // The direction angle is EndRotation.z + FiringAngle + 90, turned into (sin,
				    // cos). With z and sway both 0 that is (1,0), mirrored to (-1,0) when y is 0.
				    // Any other y keeps the raw ShootVector. The result is scaled by Power.
				    Vector2 BackUp = ShootVector;
                    float TargetAngle = 0;
                    if (EndRotation.y == 0)
                    {
                        TargetAngle = (EndRotation.z + FiringAngle + 90);
                        BackUp = new Vector2(Mathf.Sin(Mathf.Deg2Rad*TargetAngle), Mathf.Cos(Mathf.Deg2Rad*TargetAngle));
                        BackUp.x = -BackUp.x;
                    }
                    else if (EndRotation.y == 180)
                    {
                        TargetAngle = (EndRotation.z + FiringAngle + 90);
                        BackUp = new Vector2(Mathf.Sin(Mathf.Deg2Rad * TargetAngle), Mathf.Cos(Mathf.Deg2Rad * TargetAngle));
                    }
					Player.FireInDirection (BackUp * Power);
				    RotationState = eRotationState.WATCH;
				    MyAnimator.StopPlayback();
				}
                else
                {
                    Player.transform.position = transform.position;
                }
                break;        
            case eRotationState.FLYING:
	            break;
	        default:
	            break;
	    }
	}

	void OnTriggerEnter(Collider other)
	{
        // Only a collider entering during WATCH can start a launch, so entries during a launch are
        // ignored.
        if (RotationState != eRotationState.WATCH) return;

        // Any collider not tagged GroundItem starts the catch, provided Player was found in Start.
        if (other.gameObject.tag != "GroundItem" && Player)
		{
			MyAnimator.Play ("Enter");
            RotationState = eRotationState.CATCH;
            FiringTime = .15f;
			FollowCam.zoomOut = CameraDist;
        }
	}
}
