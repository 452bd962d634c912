/*
 * Forwards an animator state's enter, exit and update callbacks to inspector-assigned UnityEvents,
 * skipping any that are null.
 */
using UnityEngine;
using UnityEngine.Events;

public class AnimatorStateEvents : StateMachineBehaviour {
	public UnityEvent onStateEnter;
	public UnityEvent onStateExit;
	public UnityEvent onStateUpdate;

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (onStateEnter!=null) {
			onStateEnter.Invoke();
		}
	}
	
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (onStateExit!=null) {
			onStateExit.Invoke();
		}
	}

	/// <summary>
	/// Called each frame while the state is active, so listeners here run every frame.
	/// </summary>
	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) {
		if (onStateUpdate!=null) {
			onStateUpdate.Invoke();
		}
	}
}
