/*
 * Contract for a stationary target, configured through Setup with a FixedTargetData.
 */
namespace Soccer.Targets
{
	public interface IFixedTarget
	{
		void Setup(FixedTargetData data);
	}
}
