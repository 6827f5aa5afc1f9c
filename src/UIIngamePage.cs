// The in-game page: scores, turn and extra-time countdowns, notices, shot power, feints, wind, thunder bonus and mini-game counters.
using System.Collections;
using System.Collections.Generic;
using Soccer;
using Soccer.Targets;
using UnityEngine;
using UnityEngine.UI;

public class UIIngamePage : MonoBehaviour
{
	public enum GeneralNoticeTypes
	{
		Positive,
		Negative
	}

	public static Color activeThunderModeBarColor = new Color(1f, 0.85f, 0.1f);
	public static Color ghostThunderModeBarColor = new Color(1f, 1f, 1f, 0.35f);

	public int PlayerHits;
	public int OpponentHits;
	public int PlayerHitsForBest;
	public int OpponentHitsForBest;
	public int drawCount;
	public float SecondsToWait;
	public float countdownSeconds = 3f;

	public Text tfPlayerHits;
	public Text tfOpponentHits;
	public Text tfCountdown;
	public GameObject countdownGo;
	public GameObject extraTimeNoticeGo;
	public Text tfGeneralNotice;
	public GameObject generalNoticePositiveGo;
	public GameObject generalNoticeNegativeGo;
	public GameObject goalNoticePlayerGo;
	public GameObject goalNoticeOpponentGo;
	public Text tfGKMistakeNotice;
	public Text tfPlayerPointsNotice;
	public Text tfOpponentPointsNotice;
	public Text tfOpponentNotificationArea;
	public GameObject goldBonusNoticeGo;
	public GameObject superChargedNoticeGo;
	public GameObject hitShotOppDestGo;
	public Text tfLifes;
	public Text tfShotCount;
	public Text tfWindSpeed;
	public RectTransform windArrow;
	public GameObject windGroup;
	public GameObject feintsGroup;
	public Toggle[] feintToggles;
	public Image[] playerShotMarks;
	public Image[] opponentShotMarks;
	public Color shotMarkGoalColor = Color.green;
	public Color shotMarkMissColor = Color.red;

	public Text swipeSpeed;
	public Text swipeSpeedOpp;
	public Slider swipeForce;
	public Image swipeForceArrow;
	public Image SwipeForceIcon;
	public GameObject PlayerSwipeSpeedGo;
	public Color SlowColor;
	public Color SlowColorLigt;
	public Color MediumColor;
	public Color MediumColorLight;
	public Color FastColor;
	public Color FastColorLight;

	public Slider thunderProgress;
	public Slider thunderProgressBack;
	public Image thunderProgressFill;
	public GameObject thunderEffect;
	public Image thunderIcon;
	public ParticleSystem thunderIconParticle;
	public GameObject SuperChargedPlayer;
	public GameObject SuperChargedOpponent;

	public Toggle barrierToggle;
	public GameObject miniGamesTimeGroup;
	public GameObject miniGamesLifesGroup;
	public GameObject miniGamesShotsGroup;

	bool countdownActive;
	float countdownEnd;
	GameObject countdownRoot;
	int shotCountShown;
	readonly List<int> availableFeints = new List<int>();
	Coroutine generalNoticeCoroutine;
	Coroutine pointsNoticeCoroutine;

	void Start()
	{
		UIRoot.Instance.PlayerScoreChanged += OnPlayerScoreChanged;
		UIRoot.Instance.OpponentScoreChanged += OnBotScoreChanged;
	}

	// A target the player's ball hits (BallPhysics tells UIRoot): in a minigame, played alone, the page counts it (its stars go by
	// the hits), and in a shooting race (against the bot FakeServer.EndMatch ends it by the page's hits; online the server's
	// MATCH_ENDED gives the final points); a free-kick match's points come from its server.
	void OnPlayerScoreChanged(TargetHit hitTarget)
	{
		GameManager.GameplayTypes gameplay = GameManager.Instance.CurrentGameplay;
		if (gameplay != GameManager.GameplayTypes.MiniGame && gameplay != GameManager.GameplayTypes.TargetRace)
			return;
		PlayerHits++;
		UpdateTexts();
		ShowPlayerPointsNotice(1, 0, hitTarget);
	}

	private void Signal_OnShow(UIPage page)
	{
		PlayerHits = 0;
		OpponentHits = 0;
		PlayerHitsForBest = 0;
		OpponentHitsForBest = 0;
		HideNotices();
		UpdateTexts();
		if (countdownActive)
			StartCoroutine(Countdown());
	}

	// The countdown's coroutine stops with the page: a match left in its countdown (the shooting race's end) must not hold the
	// goalkeeper's inputs off after it (GoalkeeperInputs reads IsCountdownActive).
	void OnDisable()
	{
		countdownActive = false;
	}

	void HideNotices()
	{
		SetActive(generalNoticePositiveGo, false);
		SetActive(generalNoticeNegativeGo, false);
		SetActive(goalNoticePlayerGo, false);
		SetActive(goalNoticeOpponentGo, false);
		SetActive(extraTimeNoticeGo, false);
		SetActive(countdownGo, false);
		SetActive(goldBonusNoticeGo, false);
		SetActive(superChargedNoticeGo, false);
		if (tfPlayerPointsNotice != null)
			tfPlayerPointsNotice.gameObject.SetActive(false);
		if (tfOpponentNotificationArea != null)
			tfOpponentNotificationArea.gameObject.SetActive(false);
	}

	static void SetActive(GameObject go, bool active)
	{
		if (go != null)
			go.SetActive(active);
	}

	static void SetText(Text text, string value)
	{
		if (text != null)
			text.text = value;
	}

	public void UpdateTexts()
	{
		SetText(tfPlayerHits, PlayerHits.ToString());
		SetText(tfOpponentHits, OpponentHits.ToString());
	}

	// The pause button: the quit confirmation over the match.
	public void Signal_OnPauseRelease()
	{
		UIManager.Instance.PushPopup("QuitConfirmPopup");
	}

	public bool IsCountdownActive()
	{
		return countdownActive;
	}

	public void ShowTimeCountdown()
	{
		StartCountdown(countdownSeconds, countdownGo);
	}

	public void ShowTimeCountdownForExtraTime(double startTime)
	{
		float remaining = countdownSeconds - (float)(PlayerData.Instance.currentServerUnixTimestamp - startTime) / 1000f;
		StartCountdown(Mathf.Max(0f, remaining), extraTimeNoticeGo);
	}

	// Run now while the page shows, else from its showing: a match's start asks for its countdown before going to this page.
	void StartCountdown(float seconds, GameObject root)
	{
		countdownActive = true;
		countdownEnd = Time.realtimeSinceStartup + seconds;
		countdownRoot = root;
		if (gameObject.activeInHierarchy)
			StartCoroutine(Countdown());
	}

	IEnumerator Countdown()
	{
		SetActive(countdownRoot, true);
		while (Time.realtimeSinceStartup < countdownEnd)
		{
			SetText(tfCountdown, Mathf.CeilToInt(countdownEnd - Time.realtimeSinceStartup).ToString());
			yield return null;
		}
		SetActive(countdownGo, false);
		countdownActive = false;
		// The match clock, stopped while a mini game's countdown shows, runs from its end.
		Manager<GameplayManager>.Get().UnPauseMatchTime();
	}

	public void ShowExtraTimeNotice()
	{
		SetActive(extraTimeNoticeGo, true);
	}

	public void HideExtraTimeNotice()
	{
		SetActive(extraTimeNoticeGo, false);
	}

	public void ShowGeneralNotice(string localeKey, GeneralNoticeTypes type, float duration)
	{
		SetText(tfGeneralNotice, LocalizationManager.Instance.GetLocaleString(localeKey));
		GameObject notice = type == GeneralNoticeTypes.Positive ? generalNoticePositiveGo : generalNoticeNegativeGo;
		if (generalNoticeCoroutine != null)
			StopCoroutine(generalNoticeCoroutine);
		SetActive(generalNoticePositiveGo, false);
		SetActive(generalNoticeNegativeGo, false);
		generalNoticeCoroutine = StartCoroutine(ShowFor(notice, duration));
	}

	IEnumerator ShowFor(GameObject go, float duration)
	{
		SetActive(go, true);
		yield return new WaitForSeconds(duration);
		SetActive(go, false);
	}

	public void ShowGoalNotice(bool opponentScored)
	{
		StartCoroutine(ShowFor(opponentScored ? goalNoticeOpponentGo : goalNoticePlayerGo, 1.5f));
	}

	public void ShowGKMistakeNotice(string infoString)
	{
		SetText(tfGKMistakeNotice, infoString);
		if (tfGKMistakeNotice != null)
			StartCoroutine(ShowFor(tfGKMistakeNotice.gameObject, 1.5f));
	}

	public void ShowOpponentNotificationArea(string localeKey)
	{
		SetText(tfOpponentNotificationArea, LocalizationManager.Instance.GetLocaleString(localeKey));
		if (tfOpponentNotificationArea != null)
			tfOpponentNotificationArea.gameObject.SetActive(true);
	}

	public void ShowPlayerPointsNotice(int points, int bonusPoints, TargetHit targetHit)
	{
		SetText(tfPlayerPointsNotice, "+" + (points + bonusPoints));
		if (tfPlayerPointsNotice == null)
			return;
		if (pointsNoticeCoroutine != null)
			StopCoroutine(pointsNoticeCoroutine);
		pointsNoticeCoroutine = StartCoroutine(ShowFor(tfPlayerPointsNotice.gameObject, 1.5f));
	}

	public void HidePlayerPointsNotice()
	{
		if (pointsNoticeCoroutine != null)
			StopCoroutine(pointsNoticeCoroutine);
		if (tfPlayerPointsNotice != null)
			tfPlayerPointsNotice.gameObject.SetActive(false);
	}

	// A target the bot's ball hits (BallPhysics tells UIRoot of the AI's ball only): the bot's hit in a shooting race against it.
	void OnBotScoreChanged(TargetBase target, TargetPart part)
	{
		if (GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.TargetRace)
			OnOpponentScoreChanged(target.targetType, OpponentHits + 1, 1);
	}

	public void OnOpponentScoreChanged(TargetType targetType, int totalPoints, int shotPoints)
	{
		OpponentHits = totalPoints;
		UpdateTexts();
		if (shotPoints > 0 && tfOpponentPointsNotice != null)
		{
			tfOpponentPointsNotice.text = "+" + shotPoints;
			StartCoroutine(ShowFor(tfOpponentPointsNotice.gameObject, 1.5f));
		}
	}

	public void OnPenaltyShotGoal(bool isPlayer)
	{
		MarkShot(isPlayer, true);
	}

	public void OnPenaltyShotMiss(bool isPlayer)
	{
		MarkShot(isPlayer, false);
		// The keeper's mini game: each of the striker's shots saved is the player's hit, which its stars count.
		GameplayManager.StateData data = Manager<GameplayManager>.Get().GetStateData();
		if (!isPlayer && data.gameType == GameplayManager.GameType.MiniGame && data.otherBallPhysics.gkCollided)
		{
			PlayerHits++;
			UpdateTexts();
		}
	}

	void MarkShot(bool isPlayer, bool goal)
	{
		Image[] marks = isPlayer ? playerShotMarks : opponentShotMarks;
		if (marks == null)
			return;
		foreach (Image mark in marks)
		{
			if (!mark.gameObject.activeSelf)
			{
				mark.gameObject.SetActive(true);
				mark.color = goal ? shotMarkGoalColor : shotMarkMissColor;
				return;
			}
		}
	}

	public void UpdateGKUiFromServer(List<int> playerShots, List<int> opponentShots)
	{
		SetMarks(playerShotMarks, playerShots);
		SetMarks(opponentShotMarks, opponentShots);
	}

	void SetMarks(Image[] marks, List<int> shots)
	{
		if (marks == null)
			return;
		for (int i = 0; i < marks.Length; i++)
		{
			bool shown = i < shots.Count;
			marks[i].gameObject.SetActive(shown);
			if (shown)
				marks[i].color = shots[i] > 0 ? shotMarkGoalColor : shotMarkMissColor;
		}
	}

	public void OnNextTurn()
	{
		HidePlayerPointsNotice();
	}

	public void OnSetupNewShot()
	{
		SetActive(goalNoticePlayerGo, false);
		SetActive(goalNoticeOpponentGo, false);
	}

	public void PrepareFeints(List<int> tricks)
	{
		availableFeints.Clear();
		availableFeints.AddRange(tricks);
		if (feintToggles == null)
			return;
		for (int i = 0; i < feintToggles.Length; i++)
			feintToggles[i].gameObject.SetActive(availableFeints.Contains(i));
	}

	public void ResetFeintsToggle()
	{
		availableFeints.Clear();
		if (feintToggles == null)
			return;
		foreach (Toggle toggle in feintToggles)
			toggle.isOn = false;
	}

	public void SetFeintToggleOnChangeTurn(bool striker)
	{
		SetActive(feintsGroup, striker && availableFeints.Count > 0);
	}

	public void SetVisibleHitShotOppDest(bool visible)
	{
		SetActive(hitShotOppDestGo, visible);
	}

	public void UpdateWindUi(float windAcceleration, float angle, bool animate)
	{
		SetActive(windGroup, windAcceleration > 0f);
		SetText(tfWindSpeed, windAcceleration.ToString("F1"));
		if (windArrow != null)
			windArrow.localRotation = Quaternion.Euler(0f, 0f, -angle);
	}

	public void SetThunderModeBarFillColor(Color color)
	{
		if (thunderProgressFill != null)
			thunderProgressFill.color = color;
	}

	public void ShowGoldBonus()
	{
		StartCoroutine(ShowFor(goldBonusNoticeGo, 1.5f));
	}

	public void ShowSuperCharged()
	{
		StartCoroutine(ShowFor(superChargedNoticeGo, 1.5f));
	}

	public void SetupUiForTargetShootingMiniGame(GameplayManager.StateData data)
	{
		data.miniGameData.lifesRemaining = data.miniGameData.lifesLimit;
		SetActive(miniGamesTimeGroup, data.miniGameData.useTimeLimit);
		SetActive(miniGamesLifesGroup, data.miniGameData.useLifesLimit);
		SetActive(miniGamesShotsGroup, false);
		SetText(tfLifes, data.miniGameData.lifesRemaining.ToString());
	}

	public void SetupUiForRedBlueMiniGame(GameplayManager.StateData data)
	{
		shotCountShown = data.miniGameData.redBlueConfig.shotCount;
		SetActive(miniGamesTimeGroup, false);
		SetActive(miniGamesLifesGroup, false);
		SetActive(miniGamesShotsGroup, true);
		SetText(tfShotCount, shotCountShown.ToString());
	}

	public void UpdateLifes(int delta)
	{
		GameplayManager.StateData data = Manager<GameplayManager>.Get().GetStateData();
		data.miniGameData.lifesRemaining = Mathf.Max(0, data.miniGameData.lifesRemaining + delta);
		SetText(tfLifes, data.miniGameData.lifesRemaining.ToString());
	}

	public void UpdateShotCount(int delta)
	{
		GameplayManager.StateData data = Manager<GameplayManager>.Get().GetStateData();
		data.miniGameData.redBlueConfig.shotCount = Mathf.Max(0, data.miniGameData.redBlueConfig.shotCount + delta);
	}

	public void UpdateShotCountGfx(int delta)
	{
		shotCountShown = Mathf.Max(0, shotCountShown + delta);
		SetText(tfShotCount, shotCountShown.ToString());
	}
}
