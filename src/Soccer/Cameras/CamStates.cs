/*
 * Names the camera modes, from cutscenes through striker and goalkeeper ball following; None is 0
 * and the default.
 */
namespace Soccer.Cameras
{
	public enum CamStates
	{
		None,
		BagCutscene,
		FinishGameCutscene,
		PrepareStriker,
		StrikerBallFollow,
		PrepareStrikerReplay,
		StrikerBallReplayFollow,
		PrepareGoalkeeper,
		GoalkeeperBallFollow,
		SpecialEventReward
	}
}
