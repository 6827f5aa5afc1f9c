/*
 * Describes one event stage by its id, position, cup, and prize and reward ids, and orders stages
 * by position. Rewards come from the prize parser using rewardId. They are cached together with
 * the attempt count and player level they were read for.
 */
using System.Collections.Generic;
using System.Text;

public class SpecialEventStageDescription : System.IComparable {

	public int stageId;
	public int stagePosition;
	public SpecialEventCup cup;
	public string prizeId;
	public string rewardId;

	private List<SpecialEventReward> rewards;
	private int playerLevelOnLastRead;
	private int attemptCounterOnLastRead;

	public override string ToString() {
		StringBuilder result = new StringBuilder();
		result.Append(stageId);
		result.Append(" ");
		result.Append(cup);

		// Display uses attempt count 0 and level 10, which also replaces the reward cache with
		// that read.
		if (HasAnyPrize(0, 10)) {
			result.Append(" ");
			result.Append(prizeId);
		}

		return result.ToString();
	}

	public bool HasAnyPrize(int attemptCount, int playerLevel) {
		// A prize needs a prize id or a cup other than None, and the reward list must be non-null.
		return (!string.IsNullOrEmpty(prizeId) || cup != SpecialEventCup.None) && GetRewards(attemptCount, playerLevel) != null;
	}

	public List<SpecialEventReward> GetRewards(int attemptCount, int playerLevel) {
		int playerLevelReadNow = playerLevel;
		// Re-parses when nothing is cached or when either input differs from the last read; a null
		// result stays uncached, so the next call parses again.
		if (this.rewards == null || playerLevelReadNow != playerLevelOnLastRead || attemptCounterOnLastRead != attemptCount) {
			this.rewards = SpecialEventLoopPrizeParser.GetPrizeFromConfiguration(rewardId, attemptCount, playerLevelReadNow);
			this.attemptCounterOnLastRead = attemptCount;
			this.playerLevelOnLastRead = playerLevelReadNow;
		}
		return rewards;
	}

	public int CompareTo(object obj) {

		SpecialEventStageDescription specialEventStageDescription = obj as SpecialEventStageDescription;
		// Anything that is not a stage sorts before this one.
		if (specialEventStageDescription == null)
			return 1;

		if (stagePosition > specialEventStageDescription.stagePosition) {
			return 1;
		}

		if (stagePosition < specialEventStageDescription.stagePosition) {
			return -1;
		}

		return 0;
	}
}
