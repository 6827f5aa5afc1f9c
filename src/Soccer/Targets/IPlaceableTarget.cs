/*
 * Contract for a target placed at one goal position, which is also exposed in world space, with an
 * isMoving flag.
 */
namespace Soccer.Targets
{
    using UnityEngine;

    public interface IPlaceableTarget
    {
        Vector2 fixedGoalPosition { get; set; }

        Vector3 fixedWorldPosition { get;}

        bool isMoving { get; }

        void Setup(PlaceableTargetData data);
    }
}
