/*
 * Setup values for IPlaceableTarget: id, spawn time, type and a single goal position.
 */
namespace Soccer.Targets
{
    using UnityEngine;

    public struct PlaceableTargetData
    {
        public int id;
        public float spawnTime;
        public TargetType targetType;
        public Vector2 goalPosition;
    }
}
