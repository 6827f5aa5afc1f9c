/*
 * Shared target types. TargetHit records a hit's point, velocity, target object and part.
 * TargetPart splits inner (0) from outer (1), and TargetType lists the shapes starting at Bullseye
 * (0). TargetData maps a type to inner and outer point values; it is a class, so it is shared by
 * reference, unlike the structs here.
 */
namespace Soccer.Targets
{
    using UnityEngine;
    
    public struct TargetHit
    {
        public Vector3 point;
        public Vector3 velocity;
        public int id; // identify the target
        public TargetBase target;
        public TargetPart part;
        public bool movingTarget;
    }

    public enum TargetPart
    {
        Inner = 0,
        Outer = 1,
    }

    public enum TargetType
    {
        Bullseye = 0,
        HalfBullseyeTop,
        HalfBullseyeBottom,
        TopLeftAngle,
        TopRightAngle,
        AnimatedBullseye,
        MovableBullseye
    }

    public class TargetData
    {
        public TargetType type;
        public int innerPoints;
        public int outerPoints;
    }
}
