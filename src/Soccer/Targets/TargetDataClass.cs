namespace Soccer.Targets
{
    public class TargetData
    {
        public TargetType type;
        public int innerPoints;
        public int outerPoints;
    }
}
