/*
 * Setup values for IMovableTarget: id, spawn time, type, goal start and end positions, speed, and
 * the X and Y move distances.
 */
namespace Soccer.Targets
{
    using UnityEngine;

    public struct MovableTargetData
    {
        public int id;
        public float spawnTime;
        public TargetType targetType;
        public Vector2 goalStartPosition;
        public Vector2 goalEndPosition;
        public float speed;
        public float moveXDistance;
        public float moveYDistance;
    }
}
