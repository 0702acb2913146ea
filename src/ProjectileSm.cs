/*
 * Destroys the animated object when it leaves this animator state.
 */
using UnityEngine;

public class ProjectileSm : StateMachineBehaviour {
    override public void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
        Destroy(animator.gameObject);
    }
}
