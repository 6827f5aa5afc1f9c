using Soccer.Targets;

namespace Soccer.Player
{
	public struct PlayerStats
	{
		public int shots;
		public int goals;
		public int score;
		public int continuousTargetHitCount;
		public int continuousTargetMissCount;
		public int continuousSavedCount;
		public int unEffortGoals;

		public void OnStartGame()
		{
			this = new PlayerStats();
		}

		public void AddShoot()
		{
			shots++;
		}

		public void AddGoal()
		{
			goals++;
		}

		public void AddGoalMiss()
		{
		}

		public void AddScore(TargetType type, TargetPart part)
		{
			score += part == TargetPart.Inner ? 2 : 1;
		}

		public void AddTargetHit()
		{
			continuousTargetHitCount++;
			continuousTargetMissCount = 0;
		}

		public void AddTargetMiss()
		{
			continuousTargetMissCount++;
			continuousTargetHitCount = 0;
		}

		public void AddSaved()
		{
			continuousSavedCount++;
		}

		public void AddUnSaved(bool unEffort)
		{
			continuousSavedCount = 0;
			if (unEffort)
			{
				unEffortGoals++;
			}
		}
	}
}
