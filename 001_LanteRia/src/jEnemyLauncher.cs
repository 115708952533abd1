/*
 * Has an enemy fire a projectile each time it stands on the ground idling. Update starts the fire
 * clip, its completion spawns a copy of LaunchBall and plays the finish clip, and that clip's
 * completion returns to idle, so the cycle repeats while the walker stays grounded.
 */
using UnityEngine;

public class jEnemyLauncher : MonoBehaviour {

    public Rigidbody LaunchBall;
    public Vector3 LaunchVel;
    public Vector3 LaunchOffset;
    public float RandHeightRange;
    private tk2dAnimatedSprite CharAnimation;
    public string IdleAnim;
    public string FireAnim;
    public string FireFinishAnim;

	void Awake () {
        CharAnimation = GetComponent<tk2dAnimatedSprite>();
        CharAnimation.Play(IdleAnim);
        CharAnimation.animationCompleteDelegate = null;
    }
    private jEnemyWalker Walker;

	void Start () {
        CharAnimation = GetComponent<tk2dAnimatedSprite>();
        Walker = GetComponent<jEnemyWalker>();
        CharAnimation.Play(IdleAnim);
	}
	
	void Update () {
        if (Walker == null)
            return;
        // Checking for the idle clip keeps a new shot from starting while the fire or finish clips
        // are still playing.
        if (Walker.onGround && (CharAnimation.IsPlaying(IdleAnim)))
        {
            CharAnimation.Play(FireAnim);
            CharAnimation.animationCompleteDelegate = FireBallDelegate;
        }
	}

    private void StartIdleDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        CharAnimation.Play(IdleAnim);
        CharAnimation.animationCompleteDelegate = null;
        
    }
    private void FireBallDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        CharAnimation.Play(FireFinishAnim);
        if (LaunchBall)
        {
            // LaunchOffset is turned into world space by the enemy's rotation, so the muzzle point
            // follows its tilt.
            Rigidbody Launched = (Rigidbody)Instantiate(LaunchBall, transform.position + transform.TransformDirection(LaunchOffset), Quaternion.identity);
            // The integer Random.Range excludes its upper bound, so the added y lies between -20
            // and 19.
            Launched.velocity = LaunchVel + new Vector3(0, Random.Range(-20, 20), 0);
        }
        // Registered after the finish clip starts, so its completion is what switches back to
        // idle.
        CharAnimation.animationCompleteDelegate = StartIdleDelegate;

    }
}
