/*
 * Pins the humanoid's hands and feet so they never sink below fixed heights. Every IK pass reads
 * each limb bone's current world position from the animated pose, raises its height to a minimum,
 * and hands it back to the Animator as an IK goal at full weight.
 */
using UnityEngine;
using UnityEngine.UI;


[RequireComponent(typeof(Animator))]

public class IKControl : MonoBehaviour {

	protected Animator animator;

    /// <summary>
    /// Limb bones are looked up once in Start and reused on every IK pass.
    /// </summary>
    protected Transform leftFoot;
    protected Transform rightFoot;
    protected Transform leftHand;
    protected Transform rightHand;

	// Use this for initialization
	void Start () 
	{
		animator = GetComponent<Animator>();

        leftFoot = animator.GetBoneTransform(HumanBodyBones.LeftFoot);
        rightFoot = animator.GetBoneTransform(HumanBodyBones.RightFoot);
        leftHand = animator.GetBoneTransform(HumanBodyBones.LeftHand);
        rightHand = animator.GetBoneTransform(HumanBodyBones.RightHand);
    }
	
	/// <summary>
	/// Runs during the Animator's IK pass, so the bone positions read here come from this frame's
	/// animated pose.
	/// </summary>
	void OnAnimatorIK()
	{
		if(animator)
        {
            Vector3 leftFootPos = leftFoot.position;
            // Foot heights are floored at 0.13 and hand heights at 0, so a foot animated at y 0.05
            // gets a goal at y 0.13, while a foot at y 0.4 keeps its position.
            leftFootPos.y = Mathf.Max(0.13f, leftFootPos.y);

            Vector3 rightFootPos = rightFoot.position;
            rightFootPos.y = Mathf.Max(0.13f, rightFootPos.y);

            Vector3 leftHandPos = leftHand.position;
            leftHandPos.y = Mathf.Max(0.0f, leftHandPos.y);

            Vector3 rightHandPos = rightHand.position;
            rightHandPos.y = Mathf.Max(0.0f, rightHandPos.y);

            // IK - foot 
            animator.SetIKPositionWeight(AvatarIKGoal.LeftFoot, 1);
            animator.SetIKPositionWeight(AvatarIKGoal.RightFoot, 1);

            animator.SetIKRotationWeight(AvatarIKGoal.LeftFoot, 1f);
            animator.SetIKRotationWeight(AvatarIKGoal.RightFoot, 1f);

            animator.SetIKPosition(AvatarIKGoal.LeftFoot, leftFootPos);
            animator.SetIKPosition(AvatarIKGoal.RightFoot, rightFootPos);

            animator.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1);
            animator.SetIKPositionWeight(AvatarIKGoal.RightHand, 1);

            animator.SetIKPosition(AvatarIKGoal.LeftHand, leftHandPos);
            animator.SetIKPosition(AvatarIKGoal.RightHand, rightHandPos);
        }
	}   
}
