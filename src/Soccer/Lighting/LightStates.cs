/*
 * Lists the lighting modes tied to game scenes; None is 0 and therefore the default.
 */
namespace Soccer.Lighting
{
	public enum LightStates
	{
		None = 0,
		Goalkeeper,
		Striker,
		Bags,
		CupReward,
		CupPresentation,
		Career,
		Scene3D,
		Scene3DLerp,
		Reward
	}
}
