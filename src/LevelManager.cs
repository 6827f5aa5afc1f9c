/*
 * Stores the shot state for each side, a lateral index and a distance type for the host and for
 * the opponent, and maps that state to a perfect forward value. It also finds and caches the main
 * camera, and holds the scene transforms and the striker and goalkeeper objects. In TargetRace,
 * ServerConnection.IsGuidGreater decides which slot a role uses, not the role itself. Start must
 * run before Instance is usable, and TimeManager.Instance must already exist at that point.
 */
using UnityEngine;

public class LevelManager : MonoBehaviour
{
	public static LevelManager Instance = null;	
	
	public enum shotDistances {close, mid, far};
	
	protected int currentLateralIdx = 0;
	protected int currentOppLateralIdx = 0;
	
	protected LevelManager.shotDistances currentDistanceType;
	protected LevelManager.shotDistances currentOppDistanceType;

	Camera m_Camera;

	public Camera Camera
	{
		get
		{
            // When no object tagged MainCamera exists, m_Camera stays null, so the tag search runs
            // again on every access.
            if(m_Camera != null)
            {
                return m_Camera;
            }
            //cached the first time
            GameObject mainCameraGO = GameObject.FindGameObjectWithTag("MainCamera");
            Camera camera = null;
            if (mainCameraGO != null)
                camera = mainCameraGO.GetComponent<Camera>();
            m_Camera = camera;
            return m_Camera;
        }
	}
	
	protected Vector3 currentPosition;
	
	/// <summary>
	/// Close gives 0.45, mid 0.58 and far 0.72. Any other value falls back to the close value.
	/// </summary>
	public float GetPerfectForward(GameManager.PlayerRole eRole)
	{
		if (CurrentDistanceType(eRole) == LevelManager.shotDistances.close)
		{
			return 0.45f;
		}    
		if (CurrentDistanceType(eRole) == LevelManager.shotDistances.mid)
		{
			return 0.58f;
		}  
		if (CurrentDistanceType(eRole) == LevelManager.shotDistances.far)
		{
			return 0.72f;
		}
		return 0.45f;
	}
	
	public LevelManager.shotDistances CurrentDistanceType(GameManager.PlayerRole role)
	{
		if (role == GameManager.PlayerRole.HOST)
			return currentDistanceType;
		return currentOppDistanceType;
	}
	
	public void SetCurrentDistanceType(GameManager.PlayerRole role, LevelManager.shotDistances distance)
	{
		if (role == GameManager.PlayerRole.HOST)
			currentDistanceType = distance;
		else
			currentOppDistanceType = distance;
	}
	
    public int GetCurrentLateralIndex(GameManager.PlayerRole role)
    {
		// The getter and the setter must use the same mapping. When IsGuidGreater(role) is false
		// the role uses currentLateralIdx, whichever side it is.
		if (GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.TargetRace)
		{
            if (!ServerConnection.Instance.IsGuidGreater(role))
                return currentLateralIdx;
			return currentOppLateralIdx;
		}
		else 
		{
			if (role == GameManager.PlayerRole.HOST)
				return currentLateralIdx;
			return currentOppLateralIdx;
		}	
    }
	
    public void SetCurrentLateralIndex(GameManager.PlayerRole role, int index)
    {
        if (GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.TargetRace)
        {
            if (!ServerConnection.Instance.IsGuidGreater(role))
                currentLateralIdx = index;
            else
                currentOppLateralIdx = index;
        }
        else
        {
            if (role == GameManager.PlayerRole.HOST)
                currentLateralIdx = index;
            else
                currentOppLateralIdx = index;
        }
    }

    public Transform[] closePositions;
    public Transform[] midPositions;
    public Transform[] farPositions;

	public Transform offgameCamTransform;
	public Transform offgameCamTransformCustomize;
	public Transform offgameCamTransformMatch;
    public Transform offgamePlayerTransformSingle;
	public Transform offgamePlayerTransformMatch;
	public Transform offgamePlayerTransformOutOfScreen;
	public Transform offgameOpponentTransformMatch;
	public Transform RewardPos_Player;
	public Transform RewardPos_Opponent;
	
	public GameObject PlayerStriker;
	public GameObject OpponentStriker;
	
	public GameObject PlayerGoalkeeper;
	public GameObject OpponentGoalkeeper;
    
	void Start()
	{
		// Assigned in Start rather than Awake, so code running in other Awake methods cannot rely
		// on it. Each new LevelManager replaces the previous one.
		Instance = this;
		// The strings name OnPause and OnResume below, so renaming those methods means updating
		// these strings too.
		TimeManager.Instance.onGamePaused.AddTarget(gameObject,"OnPause");
		TimeManager.Instance.onGameResumed.AddTarget(gameObject,"OnResume");
	}

	void OnPause()
	{
	}  
	void OnResume()
	{
	}
	
	// Public Interface
	public void ResetPositions()
	{
		currentLateralIdx = 0;
		currentOppLateralIdx = 0;
		currentDistanceType = LevelManager.shotDistances.close;
		currentOppDistanceType = LevelManager.shotDistances.close;
	}
	
	/// <summary>
	/// Unlike ResetPositions, this resets only the host distance type; currentOppDistanceType keeps
	/// its value.
	/// </summary>
	void OnInitSession()
	{
		currentLateralIdx = 0;
		currentOppLateralIdx = 0;
		currentDistanceType = LevelManager.shotDistances.close;  
	}
	
	void OnStartGameplay()
	{
		TurnManager.Instance.OpponentBallGO.SetActive(true);
		// Sends SetupNewShotOpponent with currentPosition to the opponent ball and its children,
		// after activating the ball.
		TurnManager.Instance.OpponentBallGO.BroadcastMessage("SetupNewShotOpponent", currentPosition);		
	}
}
