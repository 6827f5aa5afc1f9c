/*
 * Read-only view of a target's TargetType and its TargetTypeData.
 */
namespace Soccer.Targets
{
	public interface ITarget
	{
		TargetType targetType { get;}

		TargetTypeData targetTypeData { get;}
	}
}
