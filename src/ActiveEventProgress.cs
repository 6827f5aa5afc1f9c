using System.Collections.Generic;

public class ActiveEventProgress
{
	public int currentStageId;
	public uint lifesRemaining;
	public List<int> rewardCollectedCounters;

	public ActiveEventProgress(int stageId, uint lifesRemaining, List<int> rewardCollectedCounters)
	{
		SetData(stageId, lifesRemaining, rewardCollectedCounters);
	}

	public ActiveEventProgress(ActiveEventProgress other)
	{
		SetData(other);
	}

	public void SetData(ActiveEventProgress other)
	{
		SetData(other.currentStageId, other.lifesRemaining, other.rewardCollectedCounters);
	}

	public void SetData(int stageId, uint lifesRemaining, List<int> rewardCollectedCounters)
	{
		this.currentStageId = stageId;
		this.lifesRemaining = lifesRemaining;
		this.rewardCollectedCounters = rewardCollectedCounters != null ? new List<int>(rewardCollectedCounters) : new List<int>();
	}

	public bool Is(int stageId, uint lifesRemaining, List<int> rewardCollectedCounters)
	{
		if (this.currentStageId != stageId || this.lifesRemaining != lifesRemaining)
		{
			return false;
		}

		int count = rewardCollectedCounters != null ? rewardCollectedCounters.Count : 0;
		if (this.rewardCollectedCounters.Count != count)
		{
			return false;
		}

		for (int i = 0; i < count; i++)
		{
			if (this.rewardCollectedCounters[i] != rewardCollectedCounters[i])
			{
				return false;
			}
		}

		return true;
	}

	public override bool Equals(object obj)
	{
		ActiveEventProgress other = obj as ActiveEventProgress;
		return other != null && Is(other.currentStageId, other.lifesRemaining, other.rewardCollectedCounters);
	}

	public override int GetHashCode()
	{
		return currentStageId.GetHashCode() ^ lifesRemaining.GetHashCode();
	}
}
