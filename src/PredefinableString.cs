/// <summary>
/// Pairs a configuration string with the predefined sets that select it by default. IsPredefinedFor
/// scans the set list in order and returns true on the first match. An entry built with the
/// single-argument constructor has a null list and matches no set.
/// </summary>
public class PredefinableString
{
    public string value;

    public BuildConfigurationPredefinedSet[] useInPredefinedSets;

    public PredefinableString(string value)
    {
        this.value = value;
        useInPredefinedSets = null;
    }

    public PredefinableString(string value, params BuildConfigurationPredefinedSet[] useInPredefinedSets)
    {
        this.value = value;
        this.useInPredefinedSets = useInPredefinedSets;
    }

    public bool IsPredefinedFor(BuildConfigurationPredefinedSet predefinedSet)
    {
        if(useInPredefinedSets == null)
        {
            return false;
        }

        for(int i=0; i < useInPredefinedSets.Length; i++)
        {
            if(useInPredefinedSets[i] == predefinedSet)
            {
                return true;
            }
        }

        return false;
    }

}
