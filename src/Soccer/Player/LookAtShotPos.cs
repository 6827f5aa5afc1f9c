using UnityEngine;

namespace Soccer.Player
{
	public class LookAtShotPos : MonoBehaviour
	{
		const float kLookWeight = 0.6f;
		const float kWeightSpeed = 2f;

		public bool reversed;

		Animator animator;
		Vector3 shotPos;
		bool hasShotPos;
		float weight;

		void Start()
		{
			animator = GetComponent<Animator>();
		}

		public void SetShotPos(Vector3 position, bool relativeToGoal)
		{
			Transform goalCenter = Manager<GameplayManager>.Get().goalCenter;
			shotPos = relativeToGoal && goalCenter != null ? goalCenter.TransformPoint(position) : position;
			hasShotPos = true;
		}

		public void RequestReset()
		{
			hasShotPos = false;
			reversed = false;
		}

		void OnAnimatorIK()
		{
			if (animator == null)
				return;

			weight = Mathf.MoveTowards(weight, hasShotPos && enabled ? kLookWeight : 0f, kWeightSpeed * Time.deltaTime);

			Vector3 lookAt = shotPos;
			Transform goalCenter = Manager<GameplayManager>.Get().goalCenter;
			if (reversed && goalCenter != null)
				lookAt.x = 2f * goalCenter.position.x - lookAt.x;

			animator.SetLookAtPosition(lookAt);
			animator.SetLookAtWeight(weight);
		}
	}
}
