/*
 * Decides, for each shot, whether the bot goalkeeper saves, when it dives and where it aims.
 * InitGoalkeeperAI must run first: it sets a replay cap for the match and loads limits for the
 * skill level. PreparePlunge scores the shot's difficulty as "effort" and turns it into a percent
 * save chance. It rolls the outcome, picks off timing and targets for misses, records the result
 * in data.otherBallPhysics.playerStats, hands the target to computePlungeTargetAi and may schedule
 * fake replays. ShouldPlunge then fires once plungeTime passes and no replays remain, until
 * EndPlunge clears the prepared flag.
 */
using UnityEngine;
using Soccer;

namespace Soccer.Goalkeeper
{
	[AddComponentMenu("Soccer/Goalkeeper/GoalkeeperAI")]
	public class GoalkeeperAI : MonoBehaviour {
		
		public Soccer.AISkillLevel skillLevel;
		
		[HideInInspector]
		public int replaysToShow;
		[HideInInspector]
		public int replayShowCount;
		protected int matchReplaysShown;
		protected int matchMaxReplays;
		
		/// <summary>
		/// Effort above maxEffortHeCanSave forces a goal; only very_easy and easy lower it from the
		/// 1000 set in Init.
		/// </summary>
		protected float baseSaveChance, maxEffortHeCanSave = 100;
		protected int maxConsecutiveSaves, maxUnEffortGoals;
		/// <summary>
		/// Range for the reaction delay, added to the current time on late dives.
		/// </summary>
		protected float LateGkReactionTimeMin = 0.95f,
				LateGKReactionTimeMax = 1.3f;
		
		protected float minEffortRequired, minEffortToScore,
				tooEarlyChanceOnSlowShot = 90f;
		
		protected int maxLuckySaves;
		protected float luckySaveEffort;
		protected int currentLuckySaves;
																										
		/// <summary>
		/// prepared gates ShouldPlunge between PreparePlunge and EndPlunge.
		/// </summary>
		private bool shouldCatch, prepared;
		
		/// <summary>
		/// Absolute TimeManager.time at which the dive starts.
		/// </summary>
		private float plungeTime;
		
		public void InitGoalkeeperAI()
		{
			float randomFloat = UnityEngine.Random.Range(0f, 1f);
			matchReplaysShown = 0;
			
			// Cap is 1 with 30% odds, 2 with 30% and 3 with 40%.
			if(randomFloat < 0.3f)
			{
				matchMaxReplays = 1;
			}else if(randomFloat < 0.6f)
			{
				matchMaxReplays = 2;
			}else
				matchMaxReplays = 3;
			
			
			maxEffortHeCanSave = 1000;
			
			// Only baseSaveChance comes from configuration; the switch hard-codes the rest, and a
			// level not listed keeps earlier values.
			ConfigurationManager.AISkillsGoalkeeper gskill = ConfigurationManager.Instance.GetAISkillsGoalkeeper(skillLevel.ToString());
			
			baseSaveChance = gskill.baseSaveChance;

			switch(skillLevel)
			{
				case Soccer.AISkillLevel.very_easy:
					maxConsecutiveSaves = 2;
					maxUnEffortGoals = 5;
					
					minEffortRequired = 0f;
					minEffortToScore = 0f;
					
					maxLuckySaves = 1;
					luckySaveEffort = 2f;
					
					maxEffortHeCanSave = 4;
					
					LateGkReactionTimeMin = 1.05f;
					LateGKReactionTimeMax = 1.26f;
					
					tooEarlyChanceOnSlowShot = 85f;
				break;
				
				case Soccer.AISkillLevel.easy:
					maxConsecutiveSaves = 2;
					maxUnEffortGoals = 4;
					
					minEffortRequired = 0f;
					minEffortToScore = 0f;
					
					maxLuckySaves = 1;
					luckySaveEffort = 3f;
					
					maxEffortHeCanSave = 5.5f;
					
					LateGkReactionTimeMin = 1.05f;
					LateGKReactionTimeMax = 1.25f;
					
					tooEarlyChanceOnSlowShot = 85f;
				break;
				case Soccer.AISkillLevel.medium:
					maxConsecutiveSaves = 3;
					maxUnEffortGoals = 3;
					
					minEffortRequired = 2f;
					minEffortToScore = 0f;
					
					maxLuckySaves = 1;
					luckySaveEffort = 8f;
					
					LateGkReactionTimeMin = 1.0f;
					LateGKReactionTimeMax = 1.2f;
					
					tooEarlyChanceOnSlowShot = 86f;
					
				break;
				case Soccer.AISkillLevel.hard:
					maxConsecutiveSaves = 6;
					maxUnEffortGoals = 1;
					
					minEffortRequired = 3f;
					minEffortToScore = 2.8f;
					
					maxLuckySaves = 1;
					luckySaveEffort = 12f;
					
					LateGkReactionTimeMin = 0.99f;
					LateGKReactionTimeMax = 1.09f;
					
					tooEarlyChanceOnSlowShot = 88f;
				break;
				
				case Soccer.AISkillLevel.very_hard:
					maxConsecutiveSaves = 15;
					maxUnEffortGoals = 1;
					
					minEffortRequired = 6f;
					minEffortToScore = 4f;
					
					maxLuckySaves = 1;
					luckySaveEffort = 13.5f;
					
					LateGkReactionTimeMin = 0.95f;
					LateGKReactionTimeMax = 1.05f;
					
					tooEarlyChanceOnSlowShot = 92f;
				break;
				case Soccer.AISkillLevel.ultra_hard:
					
					maxConsecutiveSaves = 15;
					maxUnEffortGoals = 1;
					
					minEffortRequired = 7f;
					minEffortToScore = 5f;
					
					maxLuckySaves = 1;
					luckySaveEffort = 16f;
					
						
					LateGkReactionTimeMin = 0.9f;
					LateGKReactionTimeMax = 1.0f;
					
					tooEarlyChanceOnSlowShot = 96f;
				break;
			}
			
			
			currentLuckySaves = 0;
		}
		
		public void PreparePlunge(GameplayManager.StateData data)
		{
			
			// Cleared per shot, so leftover replays from the last shot cannot hold back
			// ShouldPlunge.
			replaysToShow = 0;
			replayShowCount = 0;
			
			Vector3 idealTarget = data.otherGoalkeeper.perfectPlungeTarget;
			
			Vector3 localPt = data.otherGoalkeeper.GKGraphics.InverseTransformPoint(idealTarget);
			
			plungeTime = data.otherGoalkeeper.ballETA - UnityEngine.Random.Range(0.37f, 0.56f);
			
			float shotStrenght = data.playerShots.lastShot.strength;
			
			// The lead before ball arrival depends on strength: below 0.45 it is 0.6–0.76 s, below
			// 0.8 it is 0.39–0.58 s, and otherwise 0.21–0.29 s. In the last case an 8% roll gives
			// 0.38–0.45 s plus ballPower×0.005.
			if(shotStrenght < 0.45f)
			{
				plungeTime = data.otherGoalkeeper.ballETA - UnityEngine.Random.Range(0.6f, 0.76f);
			}
			else if(shotStrenght < 0.8f)
			{
				plungeTime = data.otherGoalkeeper.ballETA - UnityEngine.Random.Range(0.39f, 0.58f);
			}
			else
			{
				
				plungeTime = data.otherGoalkeeper.ballETA - UnityEngine.Random.Range(0.21f, 0.29f);
				if(UnityEngine.Random.Range(0f, 100f) < 8f)
				{
					plungeTime = data.otherGoalkeeper.ballETA - UnityEngine.Random.Range(0.38f, 0.45f) - (data.playerShots.ballPower * 0.005f);
				}
			}
			
			
			Vector3 target = data.playerShots.lastShot.finalTarget;
			
			// Marks low shots, which later get later dives and wide early dives.
			bool rightSomeWhere = target.y < 0.37f;
			
			// Percent chance, compared against a 0–100 roll.
			float prob = baseSaveChance;
			
			if(data.useWall)
			{
				prob *= 0.93f;
			}
			
			float x = Mathf.Abs(target.x);
			
			// Zero inside |x| 2.7, then jumps, since 2.7 gives 2.16; x=3.0 gives (0.9)×3.6=3.24,
			// capped at 5.5.
			float xEff = x < 2.7 ? 0 : (x - 2.1f) * 3.6f;
			
			xEff = Mathf.Clamp(xEff, 0, 5.5f);

			// Zero below 1.7 high; y=2.0 gives 0.8×5.1=4.08, capped at 5.5.
			float y = target.y < 1.7f ? 0 : (target.y - 1.2f) * 5.1f;
			
			y = Mathf.Clamp(y, 0, 5.5f);
			
			// Zero for strength strictly between 0.25 and 0.75. Example: strength 0.9 with
			// ballPower 3 gives 2.025+1=3.025; at 0.25 or below a fixed 1.74 plus
			// (ballPower-1)×0.25 applies.
			float powerEff = shotStrenght  > 0.25 && shotStrenght  < 0.75f ? 0 : (shotStrenght * 2.25f) + ((data.playerShots.ballPower - 1) * 0.5f);
			
			if(shotStrenght <= 0.25f)
			{
				powerEff = (1.74f) + ((data.playerShots.ballPower - 1) * 0.25f);
			}
			
			
			float curveEff = Mathf.Abs(data.playerInputs.lastTouch.lateralInput) * 0.03f + ((data.playerShots.ballCurve - 1) * 0.43f);
			
			
			// Low shots get a fixed height effort of 2, and below 0.35 their curve no longer
			// counts.
			if(target.y < 0.55f)
			{
				y = 2f;
				
				if(target.y < 0.35f)
				{
					curveEff = 0f;
				}
			}
			
			float trickEff = data.playerShots.trickIndex > 0 ? 2.5f : 0;
			
			
			
			float effort = xEff + y + powerEff + curveEff + trickEff;
			
			float effortMul = 1f;
			
			// After two or more straight saves, effort costs 1.25× as much chance.
			if(data.otherBallPhysics.playerStats.continuousSavedCount >= 2)
			{
				effortMul = 1.25f;
			}
			prob -= effort * effortMul;
			
			// A forced goal is checked before a forced save. Either the saves-in-a-row limit or
			// the effort cap wins over a low effort.
			if(data.otherBallPhysics.playerStats.continuousSavedCount >= maxConsecutiveSaves || effort > maxEffortHeCanSave)
			{
				prob = 0;
			}
			else if(effort < minEffortToScore || (data.otherBallPhysics.playerStats.unEffortGoals >= maxUnEffortGoals && effort < minEffortRequired))
			{
				prob = 100;
			}
			
			bool autoParry = ConfigurationManager.Instance.GetGeneralParameter("useAutoParryForBot", false);
			
			// Auto-parry forces a save for shots near the keeper's centre and below 1.5 high,
			// above easy only. It overrides even the forced goal above.
			if(autoParry && Mathf.Abs(localPt.x) < 0.55f && target.y < 1.5f && skillLevel != Soccer.AISkillLevel.very_easy
					&& (skillLevel != Soccer.AISkillLevel.easy))
			{
				prob = 100;
			}
			
			shouldCatch = UnityEngine.Random.Range(0f, 100f) <= prob;
			
			
			bool cornerStuff = false;
			
			cornerStuff = x < 3.65f && target.y < 2.26f;
			
			// Targets past |x| 3.79–3.99 or above 2.34 always end as misses at the mustMiss
			// branch.
			bool mustMiss = x > 3.79f + UnityEngine.Random.Range(0f, 0.2f) || target.y > 2.34f;
			
			
			// Counts hard saves near the goal centre; with maxLuckySaves of 1 at every level,
			// every second such save becomes a miss and the count restarts.
			if(shouldCatch && effort >= luckySaveEffort && cornerStuff )
			{
				currentLuckySaves++;
				if(currentLuckySaves > maxLuckySaves)
				{
					shouldCatch = false;
					currentLuckySaves = 0;
				}
			}
			
			if(!shouldCatch)
			{
				
				// On a miss, missCoef is the percent chance to dive at all rather than shift.
				float missCoef = 80f;
				
				bool twistSideBackCorner = data.playerShots.ballCurve >= 3
					&& Mathf.Abs(data.playerShots.lastShot.lateralForce.x) > 3f
					&& Mathf.Abs(data.playerShots.lastShot.finalTarget.x) < 4f
					&& data.playerShots.lastShot.finalTarget.y > 0.6f
					&& Mathf.Sign(data.playerShots.lastShot.lateralForce.x) == Mathf.Sign(data.playerShots.lastShot.finalTarget.x);
				
				// Example: lateral force 4 gives 3.2; strength 0.8 with ballPower 2 gives 7.68;
				// curve 3 gives 6.3; the total is 17.18, capped at 85.
				float twistProb = (Mathf.Abs(data.playerShots.lastShot.lateralForce.x) * Mathf.Abs(data.playerShots.lastShot.lateralForce.x) * 0.2f)
					+(shotStrenght * shotStrenght * data.playerShots.ballPower * 6f)
					+ (data.playerShots.ballCurve * data.playerShots.ballCurve * 0.7f);
				
				twistProb = Mathf.Clamp(twistProb, 0f, 85f);
				
				bool twistsAdvantage =  twistSideBackCorner && UnityEngine.Random.Range(0f, 100f) < twistProb;
				
				if(twistsAdvantage)
				{
					missCoef -= 25f;
				}
				
				bool dive = UnityEngine.Random.Range(0f, 100f) < missCoef;
				
				bool sideMove = false;
				bool vertMove = false;
				bool tooEarly = false;
				
				if(dive)
				{
					float tooEarlyprob = 30f;
					
					if(shotStrenght < 0.4f)
					{
						tooEarlyprob = tooEarlyChanceOnSlowShot;
					}
					// Shots at strength 0.8 or more are never early.
					tooEarly = UnityEngine.Random.Range(0f, 100f) < tooEarlyprob && shotStrenght < 0.8;
					
					if(tooEarly)
					{
						Debug.Log("TOO EARLY" + TimeManager.time + "eta" + data.otherGoalkeeper.ballETA);
						// An early dive starts no sooner than 0.72 s from now, else 0.58–0.9 s
						// before the ball arrives.
						plungeTime = Mathf.Max(TimeManager.time + 0.72f,data.otherGoalkeeper.ballETA - UnityEngine.Random.Range(0.58f, 0.9f));
						
						Debug.Log("PLUNGE" + plungeTime + "delta" + (plungeTime - TimeManager.time));
					}
					else
					{
						// A late dive starts after the reaction delay or 0.27 s before arrival,
						// whichever is later; slow low shots add 0.55 s more.
						plungeTime = Mathf.Max(TimeManager.time + UnityEngine.Random.Range(LateGkReactionTimeMin, LateGKReactionTimeMax),data.otherGoalkeeper.ballETA - UnityEngine.Random.Range(0.27f, 0.27f));
						
						if(rightSomeWhere && shotStrenght < 0.5f)
						{
							plungeTime += 0.55f;
						}
					}
					
					sideMove = UnityEngine.Random.Range(0f, 100f) < 7f;
					vertMove = UnityEngine.Random.Range(0f, 100f) < 12f;
				}else
				{
					
					// Without a dive, the keeper shifts sideways 30% of the time and otherwise
					// vertically; 10% gives both.
					float probSide = 30f;
					sideMove = UnityEngine.Random.Range(0f, 100f) < probSide;
					vertMove = !sideMove;
					
					if(UnityEngine.Random.Range(0f, 100f) < 10f)
					{
						sideMove = true;
						vertMove = true;
					}
				}
				
				if(twistsAdvantage)
				{
					sideMove = true;
					
					if(vertMove && UnityEngine.Random.Range(0f, 100f) < 75f)
					{
						vertMove = false;
					}
				}
				// A twist shot without the advantage cancels any side move.
				if(twistSideBackCorner && !twistsAdvantage)sideMove = false;
				
				// Tricks override timing with 80% odds, or 70% for trick 1; other indexes leave
				// timing as it is.
				float trickProb = 80;
				if(data.playerShots.trickIndex == 1)
				{
					trickProb = 70;
				}
				if(UnityEngine.Random.Range(0f, 100f) < trickProb)
				{
					switch(data.playerShots.trickIndex)
					{
					case 1:
						plungeTime = TimeManager.time + UnityEngine.Random.Range(0.69f, 0.81f);
						sideMove = false;
						break;
					case 2:
						plungeTime = Mathf.Max(TimeManager.time + UnityEngine.Random.Range(LateGkReactionTimeMin, LateGKReactionTimeMax),data.otherGoalkeeper.ballETA - UnityEngine.Random.Range(0.27f, 0.27f));
						break;
					case 3:
						plungeTime = Mathf.Max(TimeManager.time + 0.71f, data.otherGoalkeeper.ballETA - UnityEngine.Random.Range(0.57f, 1.0f));
								sideMove = false;
		                     	vertMove = false;
						break;
					}
				}
				
				if(sideMove)
				{
					// Far from centre, the target flips to the other side at 25–52% of the
					// distance, or 75% with the twist advantage: local x 2 becomes -0.5 to -1.04.
					if(Mathf.Abs(localPt.x) > 0.8f)
					{
						Vector3 pt = localPt;
						
						float mult = -UnityEngine.Random.Range(0.25f, 0.52f);
						if(twistsAdvantage)
						{
							mult = -UnityEngine.Random.Range(0.75f, 0.75f);
						}
						
						pt.x *= mult;
						
						idealTarget = data.otherGoalkeeper.GKGraphics.TransformPoint(pt);	
					}else
					{
						float updown = UnityEngine.Random.Range(0.35f, 0.7f);
	
						if(UnityEngine.Random.Range(0, 100) >= 50)
						{
							updown *= -1;
						}
						if(data.otherGoalkeeper.perfectPlungeTarget.y > 1.7f)
						{
							updown *= 1.75f;
						}
						// Near the centre, the target is offset ±0.35–0.7 along the keeper's
						// right, or 1.75× that for high targets.
						idealTarget = data.otherGoalkeeper.GKPlaneCenter.position + ( data.otherGoalkeeper.GKGraphics.right * updown); 
						
						
					}
				}
				
				if(vertMove)
				{
					// Low ideal heights push the target high, middle ones push it to 0.2, and high
					// ones go to 0.2 with 20% odds or else 1.0.
					if(data.otherGoalkeeper.perfectPlungeTarget.y < 1.55f)
					{
						idealTarget.y = UnityEngine.Random.Range(1.7f, 1.9f);
						
						if(!sideMove)
						{
							idealTarget.x = data.otherGoalkeeper.perfectPlungeTarget.x * UnityEngine.Random.Range(0.9f, 1.1f);
						}
					}
					else if(data.otherGoalkeeper.perfectPlungeTarget.y < 1.85f)
					{
						idealTarget.y = 0.2f;
					}
					else
					{
						idealTarget.y = UnityEngine.Random.Range(0, 100) < 20 ? 0.2f : (idealTarget.y = 1.0f);
					}
				}else
					idealTarget.y = data.otherGoalkeeper.perfectPlungeTarget.y;
				
				// An early dive on a low shot aims along the keeper plane toward the ball's side:
				// 1.0 out, 1.76 for far shots, and 2.25 for near-centre ones.
				if(rightSomeWhere && dive && tooEarly)
				{
					if(Mathf.Abs(localPt.x) > 0.85f)
					{
						idealTarget =  data.otherGoalkeeper.GKPlaneCenter.position + data.otherGoalkeeper.GKPlaneCenter.right * 1.0f * Mathf.Sign(localPt.x);
						
						if(Mathf.Abs(localPt.x) > 2f)
						{
							if(Mathf.Abs(data.otherGoalkeeper.perfectPlungeTarget.x) > 1f) 
							{
								idealTarget =  data.otherGoalkeeper.GKPlaneCenter.position + data.otherGoalkeeper.GKPlaneCenter.right * 1.76f * Mathf.Sign(localPt.x);

							}
							
						}
					}else
					{
						idealTarget =  data.otherGoalkeeper.GKPlaneCenter.position + data.otherGoalkeeper.GKPlaneCenter.right * 2.25f * Mathf.Sign(localPt.x);
					}
				}
				
			}//end if catch
			
			// In this case neither AddSaved nor AddUnSaved is called, and the target is clamped to
			// ±3.8 across and 0–2.8 high.
			if(mustMiss)
			{
				// bot must miss
				
				shouldCatch = false;
				
				idealTarget.x = Mathf.Clamp(idealTarget.x, -3.8f, 3.8f);
				idealTarget.y = Mathf.Clamp(idealTarget.y, 0, 2.8f);
				
			} else if(shouldCatch)
			{
				data.otherBallPhysics.playerStats.AddSaved();
			}else
			{
				data.otherBallPhysics.playerStats.AddUnSaved(effort < minEffortRequired);
			}
			
			
			// prepared is set last, so ShouldPlunge can fire only after the target and any replays
			// are set.
			data.otherGoalkeeper.computePlungeTargetAi(shouldCatch, idealTarget);
			
			ComputeFakeReplay(shouldCatch);
			
			prepared = true;
		}
		
		private void ComputeFakeReplay(bool shouldCatch)
		{
			// Replays are skipped past the match cap or at user level 2 or below. The chance is
			// 4.5%, or 7% on a miss, giving 1 replay (80%), 2 (15%) or 3 (5%).
			if(matchReplaysShown >= matchMaxReplays)return;
			
			if(PlayerData.Instance.userData.level <= 2)return;
			
			float rndReplay = UnityEngine.Random.Range(0f, 1f);	
			
			float replChance = 0.045f;
			
			if(!shouldCatch)
			{
				replChance += 0.025f;
			}
			
			if(rndReplay <= replChance)
			{
				float rndRpl = UnityEngine.Random.Range(0f, 1f);
				
				if(rndRpl < 0.8f)
				{
					replaysToShow = 1;
				}
				else if(rndRpl < 0.95f)
				{
					replaysToShow = 2;
				}else
					replaysToShow = 3;
				
				matchReplaysShown++;
			}
		}
		
		public bool ShouldPlunge(GameplayManager.StateData data)
		{
			if(data.ballPhysics.wallCollided)
				return false;
			
			if(prepared)
			{
				// Waits until the counter of shown replays, advanced elsewhere, reaches
				// replaysToShow.
				if(replaysToShow - replayShowCount <= 0)
				{
					if(TimeManager.time > plungeTime)
					{
						replaysToShow = 0;
						replayShowCount = 0;
						return true;
					}
				}
			}
			
			return false;
		}
		
		public void OnReplay(float offset)
		{
			
			// Shifts the absolute dive time by the replay's offset.
			plungeTime += offset;
		}
		
		public float GetFakeInputLag()
		{
			return 0;
		}
		
		public void EndPlunge(GameplayManager.StateData data)
		{
			// Keeps ShouldPlunge false until the next PreparePlunge.
			prepared = false;
		}
		
	}
}
