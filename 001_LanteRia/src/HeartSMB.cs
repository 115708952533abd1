/*
 * When its animator state exits, fires the Intro trigger on the Egg1 animator.
 */
using UnityEngine;
using LanteRia;

public class HeartSMB : StateMachineBehaviour
{

    public Animator Egg1;

    public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        Egg1.SetTrigger("Intro");
    }


}
