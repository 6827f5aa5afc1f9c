/*
 * Holds the reward screen's texts and containers, sets the title for a won or failed challenge,
 * and hides its GameObject on Start.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIRewardElements : MonoBehaviour
{
    public Text tfSinglePlayerPoints;
    public Text tfPointsMulti;
    public Text tfMedalBronze;
    public Text tfMedalSilver;
    public Text tfMedalGold;
    public Text tfTitle;
    public Text tfTitleMultiplayer;
    public Text tfMedalsLabel;
    public Text tfPlayerPointsLabel;

    public GameObject matchPointsMultiGo;
    public GameObject matchPointsSingleGo;
    public GameObject multiplayerGo;
    public GameObject singleplayerGo;

    public void SetTitleTexts(bool won)
    {
        tfTitle.text = LocalizationManager.Instance.GetLocaleString(won ? "career_challenge_completed" : "challenge_failed");
        // Won titles are tinted gold-yellow (250, 200, 22); failed ones are pure red.
        tfTitle.color = won ? new Color32(250, 200, 22, 255) : new Color32(255, 0, 0, 255);
    }

    private void Start()
    {
        gameObject.SetActive(false);
    }
}
