/*
 * Fills a profile view from a soccer.user_data record as rich-text lines. Each line is a caption
 * in the label colour followed by a value in the info colour at size 32. ResetData blanks every
 * field and shows the loading spinners. FillData calls it first, builds each value with its
 * fallbacks, resolves the equipped ball through BallsManager and hides the spinners. Update
 * rotates the spinners while loadingInfo is active.
 */
using UnityEngine;
using UnityEngine.UI;
using DALTETEC.Core;

public class UIUserDataContent : MonoBehaviour {

    [Header("Data Section")]
    public Text tfTotalWinningsLabel;

	public Text tfTotalWinningsValue;
	public Text tfCareerProgress;
    public Text tfCareerStars;
    public GameObject StarsIcon;
	public Text tfWinRate;
	public Text tfWinStreak;
	public Text tfWorldRank;
	public Text tfCountryRank;
	public Text tfShootingRaceRecord;
	public Text tfAchievements;

	[Header("Ball Section")]
	public Image ballIcon;
	public Text tfBallLabel;
	public Text tfBallDescription;
	public GameObject BallRoot;
	/// <summary>
	/// Set from the parsed equipped_ball; -1 after ResetData.
	/// </summary>
	[System.NonSerialized]
	public int BallId = -1;

	[Header("PanelStuff")]
	public GameObject loadingInfo;
	public GameObject loadingBall;
	
	/// <summary>
	/// Caption colour, value colour and font size spliced into every rich-text tag below.
	/// </summary>
	private string colorLabel = "#FFFFFFFF";
	private string colorInfo = "#FFDF00FF";
	private string sizeInfo = "32";

	public void ResetData() {
		BallRoot.SetActive(false);
		BallId = -1;

        tfTotalWinningsLabel.text = string.Empty;
		tfTotalWinningsValue.text = string.Empty;
		tfCareerProgress.text = string.Empty;
        tfCareerStars.text = string.Empty;
        StarsIcon.SetActive(false);
		tfWinRate.text = string.Empty;
		tfWinStreak.text = string.Empty;
		tfWorldRank.text = string.Empty;
		tfCountryRank.text = string.Empty;
		tfShootingRaceRecord.text = string.Empty;
		if (tfAchievements != null) {
			tfAchievements.text = string.Empty;
		}
		if (loadingInfo != null) {
			loadingInfo.SetActive(true);
		}
		if (loadingBall != null) {
			loadingBall.SetActive(true);
		}
	}
	
	public void FillData(soccer.user_data userData) {
		ResetData();

		string totalWinnings = StringUtils.FormatGroupSeparator(userData.total_winnings);
 		string winStreak = LocalizationManager.Instance.GetLocaleString("profile_win_streak_value");
		// $V becomes the current streak and $R the best streak.
		winStreak = winStreak.Replace(("$V"), userData.win_streak.ToString());
		winStreak = winStreak.Replace(("$R"), userData.best_win_streak.ToString());
		// Rounded percentage of games won. For example, 7 won of 9 played gives 77.78, rounded to
		// 78 and shown as 78%. Zero or fewer games played gives 0% without dividing.
		string winRate = (userData.games_played <= 0 ? "0%" : Mathf.Round((((float)(userData.games_won) / (float)(userData.games_played))) * 100).ToString("F0") + "%");
		string shootingRaceRecord = "0";
		if (userData.best_shots != string.Empty && userData.best_shots != null) {
			shootingRaceRecord = userData.best_shots;
		}
		string achievementsQtd = "0";
		if (userData.achievements_data != null && userData.achievements_data.Count > 0) {
			achievementsQtd = userData.achievements_data.Count.ToString();
		}
		// Clamped to 0..max stage id. A stored stage 12 with a maximum of 10 shows 10, and a
		// negative stage shows 0.
		int careerStage = Mathf.Clamp(userData.career_stage, 0, CareerManager.Instance.GetCareerMaxStageID());
        int careerStars = userData.career_stars;
		int worldRank = userData.best_rank_global;
		int countryRank = userData.best_rank_country;
       
        //"32", colorLabel:#FFFFFFFF colorInfo#FFDF00FF
        

         if (careerStars == -1) {
            // A star count of -1 hides the star icon and text; any other value, 0 included, shows
            // them.
            StarsIcon.SetActive(false);
            tfCareerStars.text = string.Empty;
		} else {
            StarsIcon.SetActive(true);
            tfCareerStars.text = "<size=" + sizeInfo + "><color=" + colorInfo + ">"+ careerStars.ToString() + "</color></size>";
		}



        // -1 means no recorded rank and shows "-". Any other rank gets a "#" prefix, so 42 becomes
        // #42.
        string rankingWorld = (worldRank == -1 ? "-" : "#" + worldRank.ToString());
        string rankingCountry = (countryRank == -1 ? "-" : "#" + countryRank.ToString());

        string stage = LocalizationManager.Instance.GetLocaleString("profile_career_stage_number");
        // Replace swaps every "$" in the localized template for the clamped stage number.
        stage = stage.Replace(("$"), careerStage.ToString());


        tfTotalWinningsLabel.text = "<size=" + sizeInfo + "><color=" + colorLabel + ">" + LocalizationManager.Instance.GetLocaleString("profile_total_winnings") + ":</color></size>";
		tfTotalWinningsValue.text = "<size=" + sizeInfo + "><color=" + colorInfo + ">" + totalWinnings + "</color></size>";
		tfCareerProgress.text = "<size=" + sizeInfo + "><color=" + colorLabel + ">" + LocalizationManager.Instance.GetLocaleString("profile_career") + ": </color></size><size=" + sizeInfo + "><color=" + colorInfo + ">" + stage + "</color></size>";

        string rateDescr = LocalizationManager.Instance.GetLocaleString("profile_games_won_value");
        // $W and $P in the template become games won and games played, shown in brackets after the
        // percentage.
        rateDescr = rateDescr.Replace(("$W"), userData.games_won.ToString());
        rateDescr = rateDescr.Replace(("$P"), userData.games_played.ToString());

        tfWinRate.text = "<size=" + sizeInfo + "><color=" + colorLabel + ">" + LocalizationManager.Instance.GetLocaleString("profile_win_percentage") + ": </color></size><size=" + sizeInfo + "><color=" + colorInfo + ">" + winRate + " ("+ rateDescr +")</color></size>";

		tfWinStreak.text = "<size=" + sizeInfo + "><color=" + colorLabel + ">" + LocalizationManager.Instance.GetLocaleString("profile_win_streak") + ": </color></size><size=" + sizeInfo + "><color=" + colorInfo + ">" + winStreak + "</color></size>";
		tfWorldRank.text = "<size=" + sizeInfo + "><color=" + colorLabel + ">" + LocalizationManager.Instance.GetLocaleString("profile_world_rank_record") + ": </color></size><size=" + sizeInfo + "><color=" + colorInfo + ">" + rankingWorld + "</color></size>";
		tfCountryRank.text = "<size=" + sizeInfo + "><color=" + colorLabel + ">" + LocalizationManager.Instance.GetLocaleString("profile_country_rank_record") + ": </color></size><size=" + sizeInfo + "><color=" + colorInfo + ">" + rankingCountry + "</color></size>";
		tfShootingRaceRecord.text = "<size=" + sizeInfo + "><color=" + colorLabel + ">" + LocalizationManager.Instance.GetLocaleString("profile_shooting_race_record") + ":  </color></size><size=" + sizeInfo + "><color=" + colorInfo + ">" + shootingRaceRecord + "</color></size>";
		if (tfAchievements != null) {
			tfAchievements.text = "<size=" + sizeInfo + "><color=" + colorLabel + ">" + LocalizationManager.Instance.GetLocaleString("achievements") + ": </color></size><size=" + sizeInfo + "><color=" + colorInfo + ">" + achievementsQtd + " / " + AchievementsManager.Instance.GetTotalAchievementsCount(false) + "</color></size>";
		}

		string teamIDString = userData.equipped_ball;
		// TryParse writes straight into BallId, so a non-numeric value leaves it at 0 rather than
		// the -1 set by ResetData. The ball section only appears when the id also resolves to a
		// known ball.
		if (int.TryParse(teamIDString, out BallId))
		{
			BallObj ball_aux =  Manager<BallsManager>.Get().GetBall(BallId);
			if(ball_aux != null)
			{
                BallRoot.SetActive(true);
				ballIcon.sprite = ball_aux.GetBallIconForUi();
				string levelLabel = LocalizationManager.Instance.GetLocaleString("level_label");
				tfBallDescription.text = "<size=" + sizeInfo + "><color=" + colorInfo + ">" + LocalizationManager.Instance.GetLocaleString(ball_aux.BallData.Tag) + "</color></size>" +"<size=" + sizeInfo + "><color=" + colorLabel +">"+System.Environment.NewLine+ levelLabel+" " + userData.equipped_ball_level.ToString() + "</color></size>";
                tfBallLabel.text = "<size=" + sizeInfo + "><color=" + colorLabel + ">" + LocalizationManager.Instance.GetLocaleString("opponent_equipped_ball") + ":</color></size>";

				// The ball spinner is hidden only when a ball was found; otherwise it keeps
				// showing.
				if(loadingBall != null && loadingBall != null)
				{
					loadingBall.SetActive(false);
				}
			}
        }

		// The info spinner is hidden whatever happened with the ball.
		if (loadingInfo != null) {
			loadingInfo.SetActive(false);
		}
	}

    void Update()
    {
        if ((loadingInfo != null) && loadingInfo.activeSelf)
        {
        	// Turns 150 degrees per second of master-source time about the world -Z axis. For
        	// example, a 0.02 s frame turns it 3 degrees.
        	float speedRotation = TimeManager.Instance.MasterSource.DeltaTime * 150.0f;
            loadingInfo.transform.Rotate(-Vector3.forward, speedRotation, Space.World);
            
            // The ball spinner's rotation follows loadingInfo's active state, not its own.
            if(loadingBall != null)
            	loadingBall.transform.Rotate(-Vector3.forward, speedRotation, Space.World);
        }
    }




}
