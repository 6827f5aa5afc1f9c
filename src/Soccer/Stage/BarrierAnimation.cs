/*
 * Restarts the barrier's "Take 001" child animation when a ball hit message arrives; enabling
 * resets the first child's rotation.
 */
using Soccer.Ball;
using UnityEngine;

namespace Soccer.Stage
{
    [AddComponentMenu("Soccer/Stage/BarrierAnimation")]
    public class BarrierAnimation : MonoBehaviour
    {
        const string kAnimationName = "Take 001";

        Animation anim;

        void Awake()
        {
            anim = GetComponentInChildren<Animation>();
        }

        void OnEnable()
        {
            transform.GetChild(0).localEulerAngles = Vector3.zero;
        }

        /// <summary>
        /// Rewinding before Play makes each hit replay the clip from its start, even mid-play.
        /// </summary>
        void OnBallHit(BallPhysics ball)
        {
            anim.Rewind(kAnimationName);
            anim.Play(kAnimationName);
            anim[kAnimationName].speed = 1;
        }
    }
}
