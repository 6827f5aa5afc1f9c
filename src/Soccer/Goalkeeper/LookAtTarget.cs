/*
 * Turns the goalkeeper's head toward the active ball during each IK pass, at half weight. When the
 * component is disabled, it clears the look-at target and weight instead.
 */
using UnityEngine;

namespace Soccer.Goalkeeper
{
	public class LookAtTarget : MonoBehaviour {

		protected Animator animator;

		// Use this for initialization
		void Start () 
		{
			animator = GetComponent<Animator>();
		}
		
		void OnAnimatorIK()
		{
			if( null == animator )
				return;
			if (!this.enabled) {
				animator.SetLookAtPosition( Vector3.zero );
				animator.SetLookAtWeight(0f);
				// The zero-time update applies the cleared look-at settings immediately.
				animator.Update(0);
				return;
			}

			var manager = Manager<GameplayManager>.Get();
			if( null != manager )
			{
				var ball = manager.GetStateData().GetActiveBall();
				// With no active ball, no look-at call is made in this pass.
				if( null != ball )
				{
					animator.SetLookAtPosition(ball.position);
					animator.SetLookAtWeight(0.5f);
				}
			}
		}
	}
}
