/*
 * Contract for an animated target. Setup takes an AnimatedTargetData; Play, Pause and Resume drive
 * playback, and GetFutureWorldPosition gives a position at a given time alongside the current one.
 */
namespace Soccer.Targets
{
    using UnityEngine;

    public interface IAnimatedTarget
    {
        float speed { get;}
        Vector3 currentWorldPosition { get;}

        Vector3 GetFutureWorldPosition(float time);
        
        void Setup(AnimatedTargetData data);

        void Play();

        void Pause();
        
        void Resume();
    }
}
