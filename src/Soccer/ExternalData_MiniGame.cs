/*
 * Plain data structs describing a mini game level: one struct per optional feature (waves, wall,
 * wind, fire ring, red/blue shots, crossbar challenge) and MiniGameData, which holds them all with
 * a use flag per feature, along with score, time and lives settings. Each struct is filled field
 * by field or through its constructor.
 */
using System.Collections.Generic;

namespace Soccer {
	/// <summary>
	/// Wave settings as a target count range plus a spawn value, all whole numbers.
	/// </summary>
	public struct WaveConfig {
		public int minTargets;
		public int maxTargets;
		public int spawnAt;

		public WaveConfig (int minTargets, int maxTargets, int spawnAt){
			this.minTargets = minTargets; 
			this.maxTargets = maxTargets;
			this.spawnAt = spawnAt;
		}
	}

	/// <summary>
	/// Movement range and speed range for the wall.
	/// </summary>
	public struct WallConfig {
		public bool moving;
		public float displacementMin;
		public float displacementMax;
		public float speedMin;
		public float speedMax;
		public int wallConfig;

		/// <summary>
		/// The constructor takes no value for wallConfig and always sets it to 0.
		/// </summary>
		public WallConfig (bool moving, float displacementMin, float displacementMax, float speedMin, float speedMax){
			this.moving = moving;
			this.displacementMin = displacementMin; 
			this.displacementMax = displacementMax; 
			this.speedMin = speedMin; 
			this.speedMax = speedMax;
			this.wallConfig = 0;
		}
	}

	public struct WindConfig {
		public float accelerationMin;
		public float accelerationMax;
		public float maxSpeed;

		public WindConfig (float accelerationMin, float accelerationMax, float maxSpeed){
			this.accelerationMin = accelerationMin;
			this.accelerationMax = accelerationMax;
			this.maxSpeed = maxSpeed; 
		}
	}

	public struct FireRingConfig {
		public bool moving;
		public float displacementMin;
		public float displacementMax;
		public float speedMin;
		public float speedMax;

		public FireRingConfig (bool moving, float displacementMin, float displacementMax, float speedMin, float speedMax){
			this.moving = moving;
			this.displacementMin = displacementMin; 
			this.displacementMax = displacementMax; 
			this.speedMin = speedMin; 
			this.speedMax = speedMax;
		}
	}

	/// <summary>
	/// Red/blue shot settings: shot count, chance of blue and a limit on repeats of the same color.
	/// </summary>
	public struct RedBlueConfig {
		public bool useRedBlue;
		public int shotCount;
		public float blueChance;
		public float maxSameColor;

		public RedBlueConfig (bool useRedBlue, int shotCount, float blueChance, float maxSameColor){
			this.useRedBlue = useRedBlue;
			this.blueChance = blueChance;
			this.maxSameColor = maxSameColor;
			this.shotCount = shotCount;
		}
	}

	/// <summary>
	/// configuracao de cada fase dos mini games
	/// </summary>
	public struct MiniGameData {
		/// <summary>
		/// WreckingBall is made by casting -1 to MiniGameType, so it can be used where that type is
		/// expected.
		/// </summary>
		public static class Type {
			public const GameplayManager.MiniGameType WreckingBall = (GameplayManager.MiniGameType)(-1);
		}

		public GameplayManager.MiniGameType minigameType;

		public bool useTimeLimit;
		public bool useLifesLimit;
		public bool useFireRing;
		public bool useWaves;
		public bool useWind;
		public bool useWall;
		public bool useMovingTargets;
		public bool useAnimatedTargets;
		public bool randomAnimatedTargets;

		/// <summary>
		/// Paired with animatedTargetsSpeeds for animated targets; both stay null unless assigned,
		/// because the struct default leaves reference fields null.
		/// </summary>
		public List<string> animatedTargetsPattern;
		public List<float> animatedTargetsSpeeds;
		public int animatedTargetsLifes;

		public float timeLimit;
		public int lifesLimit;

		public int completeScore;

		public FireRingConfig fireRingConfig;
		public WaveConfig waveConfig;
		public WallConfig wallConfig;
		public WindConfig windConfig;
		public RedBlueConfig redBlueConfig;
        public CrossbarChallengeConfig crossbarChallengeConfig;

		public int lifesRemaining;
		public float timeRemaining;
		public float timeOffset;

		public bool canDoSpecialMoves;

		/// <summary>
		/// Builds a multi-line debug text starting with the score, then adding only the enabled
		/// time, lives, fire ring, wave and wall sections. It does not override object.ToString, so
		/// it must be called by name.
		/// </summary>
		public string toString(){
			string retval = "completeScore -> " + this.completeScore;
			if(this.useTimeLimit){
				retval += "\n timelimit -> " + this.timeLimit;
			}
			if(this.useLifesLimit){
				retval += "\n lifesLimit -> " + this.lifesLimit;
			}
			if(this.useFireRing){
				retval += "\n firrering -> " + this.fireRingConfig.moving;
			}
			if(this.useWaves){
				retval += "\n waves ->  max " + this.waveConfig.maxTargets + " min " + this.waveConfig.minTargets;
			}
			if(this.useWall){
				retval += "\n wall -> " + this.wallConfig.moving;
			}

			return retval;
		}

		/// <summary>
		/// Gets the minigame data for ken.
		/// </summary>
		/// <returns>The minigame data for ken.</returns>
		public static MiniGameData GetMinigameDataForKen() {

			// Starts from the default struct, so every feature flag other than lives is false and
			// the other numbers are zero.
			MiniGameData miniGameData = new MiniGameData();

			// setings for kenns dailyworkout
			miniGameData.minigameType = GameplayManager.MiniGameType.TargetShoting;
			miniGameData.completeScore = 10;
			miniGameData.useLifesLimit = true;
			miniGameData.lifesLimit = 3;
			return miniGameData;
		}
	}
}
