using UnityEngine;


[SharedBetweenAnimators]
public class SMB : StateMachineBehaviour {

	public Animator masterAnimatorComponent;// cached refernce to the animator component

	override public void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex){
		// Shared between animators: the first one becomes master, and later ones jump to its layer
		// 0 state and normalized time.
		if(!masterAnimatorComponent)//check if this is the first instatiation of this statemachine
			masterAnimatorComponent = animator;
		else{
			AnimatorStateInfo asi = masterAnimatorComponent.GetCurrentAnimatorStateInfo(0);
			//synchronize layer with master animator
			animator.Play(asi.fullPathHash, 0, asi.normalizedTime);
		}
	}

}
