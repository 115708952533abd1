/*
 * Animator state callback that sets the PauseTalkForLean bool on entering the lean-forward state
 * and clears it when Idle is entered afterwards.
 */
using UnityEngine;
using DG.Tweening;

public class AppraiserSMB : StateMachineBehaviour
{
    private int pauseTalkBoolHash;
    private int leanForwardHash;
    private int idleHash;

    void Awake()
    {
        // Hashed once, so each state entry compares integers instead of strings.
        pauseTalkBoolHash = Animator.StringToHash("PauseTalkForLean");
        leanForwardHash = Animator.StringToHash("Dave_LeanForward");
        idleHash = Animator.StringToHash("Idle");
    }

    override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        if (stateInfo.shortNameHash == leanForwardHash)
        {
            animator.SetBool(pauseTalkBoolHash, true);
        }
        else if (stateInfo.shortNameHash == idleHash && animator.GetBool(pauseTalkBoolHash))
        {
            animator.SetBool(pauseTalkBoolHash, false);
        }
    }
}
