/*
 * Tracks whose turn it is in a match and times play under one of four swap rules. Alternate gives
 * each side a per-turn countdown, Together and AttackerDefender share one countdown, and
 * OnlyPlayer has none. Start caches the player, opponent and both balls by tag, and SwitchTurn and
 * OnShootBall use these references. After StartTurn, Update counts down on the TimeManager master
 * clock: it swaps turns in Alternate mode, or ends a bot TargetRace match when the shared time
 * runs out.
 */
using UnityEngine;

public class TurnManager : MonoBehaviour 
{
	public float turnTime 			= 10f;
	/// <summary>
	/// Length of the shared countdown in seconds. The TogheterTime and MatchDuration setters fill
	/// it from a millisecond value, and StartTurn copies it into togheterTimer.
	/// </summary>
	protected float togheterTime 	= 120f;
	
	public const int kUnknownClientVersion = -1;

	public enum TurnType
	{
		Undefined 	= -1,
		Player 		= 0,
		Opponent 	= 1
	}
	public enum TurnSwapLogic
	{
		OnlyPlayer = 0,
		Alternate,
		Together,
		AttackerDefender,
		/// <summary>
		/// Unalternate and None are aliases with value 0, so switch cases on OnlyPlayer also match
		/// them.
		/// </summary>
		Unalternate = OnlyPlayer, None = OnlyPlayer
	}

	private TurnSwapLogic turnSwapLogic = TurnSwapLogic.Together;
	private TurnType currentTurn 		= TurnType.Undefined;

	private float turnTimer 		= -1f;
	private float togheterTimer 	= -1f;
	private float matchDuration    	= -1f;

	private bool gameStarted 		= false;

	protected int  opponentClientVersion   = kUnknownClientVersion;
	private string opponentName 			= "Opp. name";
	private int opponentLevel				= 0;
	private int visibleOpponentLevel		= 0;
	private string opponentId 				= "none";
	private string playerId 				= "none";
	private Sprite opponentAvatarSprite 	= null;

	private GameObject playerRef;
	private GameObject opponentRef;
	private GameObject playerBallRef;
	private GameObject opponentBallRef;

	public Material playerMaterial;
	public Material opponentMaterial;

	private TurnSwapLogic defaultSinglePlayerLogic 	= TurnSwapLogic.AttackerDefender;
	private TurnSwapLogic defaultMultiplayerLogic 	= TurnSwapLogic.Together;
	protected static TurnManager instance 			= null;
	public static TurnManager Instance
	{
		get	{ return instance;}
	}
	
	public float TogheterTime
	{
		// The value is taken as milliseconds: 120000 gives togheterTime 120, but togheterTimer
		// holds 120000 until StartTurn replaces it with 120. The getter returns the running timer,
		// not the duration.
		set { togheterTimer = value; togheterTime = value/1000;}
		get { return togheterTimer; }
	}

	public float MatchDuration
	{
		// Same conversion as TogheterTime, and matchDuration keeps the seconds figure; ExtendTime
		// later overwrites it with the running timer.
		set { togheterTimer = value; togheterTime = value/1000; matchDuration = togheterTime;}
		get { return matchDuration; }
	}
	
	public TurnSwapLogic DefaultSinglePlayerLogic
	{
		get { return defaultSinglePlayerLogic;}
	}
	
	public TurnSwapLogic DefaultMultiplayerLogic
	{
		get { return defaultMultiplayerLogic;}
	}

	public void SetOpponentClientVersion(string clientVersion)
	{
		// int.TryParse sets the out value to 0 on failure, so both the empty case and a failed
		// parse reset it to -1 explicitly; "42" stores 42.
		if(string.IsNullOrEmpty(clientVersion))
		{
			opponentClientVersion = kUnknownClientVersion;
		}
		else if(!int.TryParse(clientVersion, out opponentClientVersion))
		{
			opponentClientVersion = kUnknownClientVersion;
		}
	}
	
	public int GetOpponentClientVersion()
	{
		return opponentClientVersion;
	}
	
	public string OpponentName
	{
		get { return opponentName;}
		set 
		{ 
			opponentName = value;
		}
	}
	
	public int OpponentLevel
	{
		get { return opponentLevel;}
		set 
		{ 
			opponentLevel = value;
		}
	}
	
	public int VisibleOpponentLevel
	{
		get { return visibleOpponentLevel;}
		set 
		{ 
			visibleOpponentLevel = value;
		}
	}
	
	public string PlayerId
	{
		get { return playerId;}
		set 
		{ 
			playerId = value;
		}
	}
	
	public string OpponentId
	{
		get { return opponentId;}
		set 
		{ 
			opponentId = value;
		}
	}
	
	public Sprite OpponentAvatarSprite
	{
		get { return opponentAvatarSprite;}
		set 
		{ 
			opponentAvatarSprite = value;
		}
	}

	public GameObject PlayerGO
	{
		get { return playerRef; }
	}

	public GameObject OpponentGO
	{
		get { return opponentRef; }
	}

	public GameObject PlayerBallGO
	{
		get { return playerBallRef; }
	}

	public GameObject OpponentBallGO
	{
		get { return opponentBallRef; }
	}

	public TurnSwapLogic SwapLogic
	{
		set { turnSwapLogic = value; }
		get { return turnSwapLogic;	 }
	}

	public TurnType CurrentTurn
	{
		get { return currentTurn;	}
	}

	public float RemainingTime
	{
		get 
		{ 
			// OnlyPlayer has no countdown and returns -1; Alternate reports the per-turn timer,
			// the other modes the shared one.
			float returnValue = -1f;
			switch(turnSwapLogic)
			{
			case TurnSwapLogic.Alternate:
				returnValue = turnTimer;
				break;
				
			case TurnSwapLogic.Together:
			case TurnSwapLogic.AttackerDefender:
				returnValue = togheterTimer;
				break;
			}
			
			return returnValue;
		}
	}

	public GameObject BallRef
	{
		get 
		{
			// Falls back to the player's ball when the turn is Undefined, as in Together and
			// AttackerDefender.
			GameObject returnInstance = playerBallRef;
			switch(currentTurn)
			{
			case TurnType.Player: 
				returnInstance = playerBallRef;
				break;
				
			case TurnType.Opponent: 
				returnInstance = opponentBallRef;
				break;
			}
			
			return returnInstance;
		}
	}

	public string CurrentBallTag
	{
		get 
		{
			string returnTag = string.Empty;
			return returnTag;
		}
	}

	public void ExtendTime(int extraTime)
	{
		// Adds seconds to the running shared countdown, so a 90 s remainder plus 30 becomes 120,
		// which also becomes the reported match duration.
		togheterTimer += extraTime;
		matchDuration = togheterTimer;
	}

	public bool IsMyTurn(GameManager.PlayerRole role)
	{
		// Returns false for both roles while the turn is Undefined, which StartTurn and SwitchTurn
		// set in the shared-timer modes.
		bool playerOK 	 = (role == GameManager.PlayerRole.Player && currentTurn == TurnType.Player);
		bool opponentOK  = (role == GameManager.PlayerRole.Opponent && currentTurn == TurnType.Opponent);
		return (playerOK || opponentOK);
	}

	public void ResetTurnTimer()
	{
		turnTimer = turnTime;
	}

	public void SwitchTurn()
	{
		switch(turnSwapLogic)
		{
		case TurnSwapLogic.OnlyPlayer:
			currentTurn = TurnType.Player;
			break;

		case TurnSwapLogic.Alternate:
			opponentRef.SetActive(true);
			opponentBallRef.SetActive(true);

			if(currentTurn == TurnType.Player)
				currentTurn = TurnType.Opponent;
			else
				currentTurn = TurnType.Player;

			LevelManager.Instance.BroadcastMessage("OnSwapTarget");
			break;

		case TurnSwapLogic.Together:
			currentTurn = TurnType.Undefined;
			opponentRef.SetActive(true);
			opponentBallRef.SetActive(true);
			break;
		
			case TurnSwapLogic.AttackerDefender:
			currentTurn = TurnType.Undefined;
			opponentRef.SetActive(true);
			opponentBallRef.SetActive(true);
			break;
		}
	}

	private void OnLevelStarted()
	{
		currentTurn = TurnType.Player;
	}

	public bool IsTurnStarted()
	{
		return (turnTimer > 0f) && (gameStarted);
	}

	private void OnShootBall(GameManager.PlayerRole playerShootingRole)
	{
		// In Alternate mode the ball follows whose turn it is, while in the shared modes it
		// follows the shooting role; only AttackerDefender tolerates a ball with no OnShootBall
		// receiver.
		switch(turnSwapLogic)
		{
		case TurnSwapLogic.OnlyPlayer:
			playerBallRef.SetActive(true);
			playerBallRef.SendMessage("OnShootBall");
			break;

		case TurnSwapLogic.Alternate:
			if(currentTurn == TurnType.Player)
			{
				playerBallRef.SetActive(true);
				playerBallRef.SendMessage("OnShootBall");
			}
			else
			{
				opponentBallRef.SetActive(true);
				opponentBallRef.SendMessage("OnShootBall");
			}
			break;
			
		case TurnSwapLogic.Together:
			if(playerShootingRole == GameManager.PlayerRole.Player)
			{
				playerBallRef.SetActive(true);
				playerBallRef.SendMessage("OnShootBall");
			}
			else
			{
				opponentBallRef.SetActive(true);
				opponentBallRef.SendMessage("OnShootBall");
			}
			
			
			break;
		
		case TurnSwapLogic.AttackerDefender:
			if(playerShootingRole == GameManager.PlayerRole.Player)
			{
				playerBallRef.SetActive(true);
				playerBallRef.SendMessage("OnShootBall", SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				opponentBallRef.SetActive(true);
				opponentBallRef.SendMessage("OnShootBall", SendMessageOptions.DontRequireReceiver);
			}
			break;
		}

		// Both roles get OnValidPointTriggerShoot, but OnShootPlayer goes out only for the local
		// player's shots.
		if(playerShootingRole == GameManager.PlayerRole.Player)
		{
			LevelManager.Instance.BroadcastMessage("OnValidPointTriggerShoot", GameManager.PlayerRole.Player);
			LevelManager.Instance.BroadcastMessage("OnShootPlayer", playerShootingRole);
		}else{

			LevelManager.Instance.BroadcastMessage("OnValidPointTriggerShoot", GameManager.PlayerRole.Opponent);
		}
	}

	public void StartTurn()
	{
		GameAudioManager.Instance.PlayIngameMusic();
		gameStarted 	= true;
		// Player is the default. The shared-timer modes switch it to Undefined and restart the
		// shared countdown from togheterTime, while OnlyPlayer and Alternate keep Player.
		currentTurn 	= TurnType.Player;

		switch(turnSwapLogic)
		{
		case TurnSwapLogic.OnlyPlayer:
			break;
			
		case TurnSwapLogic.Together:
			currentTurn 	= TurnType.Undefined;
			togheterTimer 	= togheterTime;
			break;

		case TurnSwapLogic.AttackerDefender:
			currentTurn 	= TurnType.Undefined;
			togheterTimer 	= togheterTime;
			break;
		}

		ServerConnection.Instance.FindReferences();
	}

	public void ResetTurn()
	{
		gameStarted 	= false;
	}

	void Awake()
	{
		// Instance points at the last TurnManager to wake, and OnDestroy clears it whichever one
		// is destroyed.
		instance = this;
	}

	void Start () 
	{
		// These references are cached once, so objects tagged later are not picked up.
		playerRef 		= GameObject.FindGameObjectWithTag("Player");
		opponentRef 	= GameObject.FindGameObjectWithTag("Opponent");
		playerBallRef 	= GameObject.FindGameObjectWithTag("BallPlayer");
		opponentBallRef = GameObject.FindGameObjectWithTag("BallOpponent");
	}

	void Update () 
	{
		// Counts down in every mode except OnlyPlayer, even before the game has started.
		float deltaTime = TimeManager.Instance.MasterSource.DeltaTime;
		if(turnSwapLogic == TurnSwapLogic.Alternate)
		{
			turnTimer 	-= deltaTime;
			
			// turnTimer is not refilled here, so unless ResetTurnTimer runs before the next frame,
			// the timer stays negative and the turn swaps again.
			if(turnTimer < 0f && gameStarted)
			{
				SwitchTurn();
				LevelManager.Instance.BroadcastMessage("SetupNewShot");
			}
		}else if(turnSwapLogic == TurnSwapLogic.Together || turnSwapLogic == TurnSwapLogic.AttackerDefender){
			
			togheterTimer 	-= deltaTime;
			
			// The timer is clamped at 0 rather than stopped, so while gameStarted stays true this
			// block, and EndMatch for a bot TargetRace game, runs again each frame.
			if(togheterTimer <= 0f && gameStarted)
			{
				togheterTimer = 0f;

				// For Target Race Logic
				if (GameManager.BotEnabled) 
				{
					GameManager gm = GameManager.Instance;
					if( gm.CurrentGameplay == GameManager.GameplayTypes.TargetRace)
					{
						FakeServer.Instance.EndMatch();
					}
				}

			}
		}
	}

	void OnDestroy()
	{
		instance 	= null;
	}
}
