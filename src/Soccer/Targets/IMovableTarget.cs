/*
 * Contract for a target that moves between a start point and an end point. These are set as
 * Vector2 goal positions and read back as Vector3 world positions. Setup takes a
 * MovableTargetData, Play and Move take a time, and Pause and Resume control the motion.
 */
namespace Soccer.Targets
{
    using UnityEngine;

    public interface IMovableTarget
    {
        Vector2 goalStartPosition { get; set; }

        Vector2 goalEndPosition { get; set; }

        Vector3 worldStartPosition { get;}

        Vector3 worldEndPosition { get;}

        float speed { get; set; }

        Vector3 currentWorldPosition { get;}

        void Setup(MovableTargetData data);

        void Play(float time);

        void Move(float time);

        Vector3 GetFutureWorldPosition(float time);

        void Pause();

        void Resume();
    }
}
