/*
 * Makes a walking enemy jump at fixed intervals through a small state machine driven from
 * FixedUpdate. After TimeToJump seconds of waiting it stops the jEnemyWalker, sets JumpVector as
 * the velocity and plays the jump clip; once y velocity turns negative it plays the fall clip and
 * waits for that clip's completion callback. The callback re-enables walking and moves to a second
 * falling state, which returns to waiting once the walker reports ground. Every state except
 * FALLING2 on landing adds a downward force of 350 each step.
 */
using UnityEngine;

public class jEnemyJumper : MonoBehaviour {
    private tk2dAnimatedSprite CharAnimation;

    public float TimeToJump = 8.0f;
    private float TimeStarted;
    private Rigidbody m_MyRigidbody;
    public Vector2 JumpVector = new Vector2(-40, -100);
    private jEnemyWalker Walker;

    public string JumpAnimation;
    public string FallAnimation;
    public string FallLoop;
    public string IdleAnimation;
    private jSpawnableItem m_pSI;

	void Start () {
        TimeStarted = Time.time;
        m_MyRigidbody = GetComponent<Rigidbody>();
        Walker = GetComponent<jEnemyWalker>();
        CharAnimation = GetComponent<tk2dAnimatedSprite>();
        // FixedUpdate uses these references, so Start must run before the first physics step.
        m_pSI = GetComponent<jSpawnableItem>();
	}

    private void FallingDelegate(tk2dAnimatedSprite sprite, int clipId)
    {
        if (FallLoop != string.Empty)
        {
            CharAnimation.Play(FallLoop);
        }
        // Clearing the delegate stops later clips from re-running this transition.
        CharAnimation.animationCompleteDelegate = null;
        Walker.bDisableWalk = false;
        TimeStarted = Time.time;
        JumpState = JUMPSTATE.FALLING2;
    }

    private enum JUMPSTATE
    {
        WAITING = 0,
        JUMPUP,
        FALLING,
        FALLING2,
        LANDING
    };

    JUMPSTATE JumpState;

	void FixedUpdate () {
        if (m_pSI.Paused)
            return;
        switch (JumpState)
        {
            case JUMPSTATE.WAITING:
                // TimeStarted is reset on landing, so the wait is measured from the last touchdown
                // rather than from the last jump.
                if (Time.time > TimeStarted + TimeToJump)
                {
                    if (JumpAnimation != string.Empty)
                    {
                        CharAnimation.Play(JumpAnimation);
                    }
                    Walker.bDisableWalk = true;
                    // With the default JumpVector y of -100 the y velocity is already negative on
                    // the next step, so JUMPUP hands over to FALLING straight away.
                    m_MyRigidbody.velocity = new Vector3(JumpVector.x, JumpVector.y, 0);
                    JumpState = JUMPSTATE.JUMPUP;
                }
                else
                {
                    m_MyRigidbody.AddForce(new Vector3(0, -350, 0), ForceMode.Force);
                }
                break;
            case JUMPSTATE.JUMPUP:
                {
                    m_MyRigidbody.AddForce(new Vector3(0, -350, 0), ForceMode.Force);
                    transform.rotation = Quaternion.identity;
                    if (m_MyRigidbody.velocity.y < 0.0f)
                    {
                        if (FallAnimation != string.Empty)
                        {
                            CharAnimation.Play(FallAnimation);
                        }
                        CharAnimation.animationCompleteDelegate = FallingDelegate;
                        // FALLING only adds force; leaving it depends on the fall clip finishing
                        // and calling FallingDelegate.
                        JumpState = JUMPSTATE.FALLING;
                    }
                    break;
                }
            case JUMPSTATE.FALLING:
                transform.rotation = Quaternion.identity;
                m_MyRigidbody.AddForce(new Vector3(0, -350, 0), ForceMode.Force);
                break;
            case JUMPSTATE.FALLING2:
                // Walker.onGround comes from jEnemyWalker, which decides when a landing counts.
                if (Walker.onGround)
                {
                    Walker.bDisableWalk = false;
                    if (IdleAnimation != string.Empty)
                    {
                        CharAnimation.Play(IdleAnimation);
                    }
                    TimeStarted = Time.time;
                    JumpState = JUMPSTATE.WAITING;
                }
                else
                {
                    transform.rotation = Quaternion.identity;
                    m_MyRigidbody.AddForce(new Vector3(0, -350, 0), ForceMode.Force);
                }
                break;
        }
	}
}
