/*
 * Describes one target to spawn. TargetClass picks the static, placeable, movable or animated
 * family. SpawnableTargetData holds the grid cell, direction, move distances, speeds, animation,
 * lives and type data, plus an enabled flag.
 */
namespace Soccer.Targets
{
    public enum TargetClass
    {
        Static,
        Placeable,
        Movable,
        Animated
    }

    public struct SpawnableTargetData
    {
        public bool enabled;
        public int column;
        public int row;
        public int direction;
        public int moveXDistance;
        public int moveYdistance;
        public float outSpeed;
        public string animName;
        public float animSpeed;
        public int lifesCount;

        public TargetType targetType;

        public TargetClass targetClass;
        
        public TargetTypeData typedata;
    }
}
