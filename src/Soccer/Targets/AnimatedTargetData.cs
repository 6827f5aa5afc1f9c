/*
 * Setup values for an animated target, taken by IAnimatedTarget.Setup: id, spawn time, type,
 * lives, speed, start offset and animation name.
 */
namespace Soccer.Targets
{
    public struct AnimatedTargetData
    {
        public int id;
        public float spawnTime;
        public TargetType targetType;
        public int lifes;
        public float speed;
        public float startOffset;
        public string animName;
    }
}
