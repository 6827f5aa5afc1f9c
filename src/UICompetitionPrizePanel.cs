/*
 * Shows the weekly ranking prize popup. OnShow takes the leaderboard results, reveals one section
 * per result type (world, country, league, friends) with its rank badge and award, and starts the
 * enter animation. The collected flag ensures prizes are added to the player's currencies once per
 * OnShow, whichever of continue, share or forced removal comes first. Continue and share hide the
 * button and, after a delay, clear "entering" to start the exit animation. Update then waits for
 * the animator to reach the exit state before removing the panel and asking GameManager to check
 * for further prizes and league promos.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;
using System.Collections.Generic;
using soccer;
using DALTETEC.Core;

/// <summary>
/// UICompetitionPrizePanel class
/// Weekly ranking prizes popup
/// </summary>
public class UICompetitionPrizePanel : MonoBehaviour
{
    public static Color firstColor = new Color(1f,1f,0f,1f); // Yellow
    public static Color secondColor = new Color(0.21176471f,0.84313726f,1f,1f); // Turquoise
    public static Color thirdColor = new Color(1f,0.70980394f,0.2784314f,1f); // Orange
    public Sprite[] medalsSprites;

    public Text tfTitle;
    public GameObject worldGo;
    public GameObject leagueGo;
    public GameObject countryGo;
    public GameObject friendsGo;
    public GameObject[] leagues;
    public Image countryFlag;
    public Text tfMessage;

    public Image avatarImage;
    
    public Text tfContinue;
    public GameObject continueBtn;
    
    public Animator anim;
    public GameObject collectFxPlaceholder;
    public ParticleSystem collectFxPrefab;
    

    /// <summary>
    /// True once closing has begun. The input handlers return early while it is set, and Update
    /// acts only while it is true.
    /// </summary>
    private bool exiting = false;
    private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
    
    private List<soccer.leaderboard_result> leaderboardResultsList;

    private ParticleSystem collectFxParticleSystem;

    /// <summary>
    /// Guards CollectPrizes so prizes are paid once per OnShow.
    /// </summary>
    private bool collected = false;
    

    /// <summary>
    /// All four sections start hidden, and each result in the list reveals the section for its
    /// type. A type missing from the list stays hidden, and a repeated type is filled again, so the
    /// last such result wins.
    /// </summary>
    public void OnShow(List<soccer.leaderboard_result> _leaderboardResults)
    {
        collected = false;
        leaderboardResultsList = _leaderboardResults;

        tfTitle.text = LocalizationManager.Instance.GetLocaleString("ranking_results");
        tfMessage.text = LocalizationManager.Instance.GetLocaleString("ranking_award_descr");
        avatarImage.sprite = PlayerData.Instance.userData.avatar;
        
        int winningCoins = (int)GameManager.CompetitionResultInfo.winnings;
        
        worldGo.SetActive(false);
        leagueGo.SetActive(false);
        countryGo.SetActive(false);
        friendsGo.SetActive(false);
        
        for ( int i = 0; i < leaderboardResultsList.Count; i++)
        {
            if(leaderboardResultsList[i].type == leaderboard_result.result_type.world)
            {
                worldGo.SetActive(true);
                
                // Each section is expected to contain btLastWeekResults/tfLabel and tfCompetition
                // children.
                worldGo.transform.Find("btLastWeekResults/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("ranking_last_week_result");
                worldGo.transform.Find("tfCompetition").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("ranking_world_tab");
                
                SetPrizeObjects(worldGo.transform, leaderboardResultsList[i]);
            }
            else if(leaderboardResultsList[i].type == leaderboard_result.result_type.country)
            {
                countryGo.SetActive(true);

                countryGo.transform.Find("btLastWeekResults/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("ranking_last_week_result");
                countryGo.transform.Find("tfCompetition").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("ranking_country_tab");
                
                // Country results also set the flag sprite from the result's country.
                countryFlag.sprite = Manager<UIData>.Get().GetCountryFlagSprite(leaderboardResultsList[i].country);
                
                SetPrizeObjects(countryGo.transform, leaderboardResultsList[i]);
            }
            else if(leaderboardResultsList[i].type == leaderboard_result.result_type.league)
            {
                leagueGo.SetActive(true);

                leagueGo.transform.Find("btLastWeekResults/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("ranking_last_week_result");
                leagueGo.transform.Find("tfCompetition").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("ranking_league_tab");
                
                SetPrizeObjects(leagueGo.transform, leaderboardResultsList[i]);
                
                // The league enum's integer value picks which element of leagues is shown; for
                // example, value 2 shows leagues[2] and hides the rest.
                for ( int j = 0, total = leagues.Length; j < total; ++j)
                {
                    leagues[j].SetActive((int)leaderboardResultsList[i].league == j);
                }
            }
            else if(leaderboardResultsList[i].type == leaderboard_result.result_type.friends)
            {
                friendsGo.SetActive(true);
                
                friendsGo.transform.Find("btLastWeekResults/tfLabel").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("ranking_last_week_result");
                friendsGo.transform.Find("tfCompetition").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("ranking_friends_tab");
                
                SetPrizeObjects(friendsGo.transform, leaderboardResultsList[i]);
            }
        }
        
        tfContinue.text = LocalizationManager.Instance.GetLocaleString("menu_collect");
        continueBtn.gameObject.SetActive(true);  // Enable continue button
        continueBtn.GetComponent<Button>().interactable = true;
        
        GameAudioManager.Instance.PlaySound("menu_panel");
        GameAudioManager.Instance.PlaySound("menu_congratulation_panel");
        anim.Play("PopupStart");
        anim.SetBool("entering",true);

        exiting = false;
    }

    private void SetPrizeObjects(Transform parent, leaderboard_result result)
    {
        // Ranks 1 to 3 show the "important" block with medal sprite rank - 1, so rank 2 uses
        // medalsSprites[1]. Higher ranks show the "normal" block with text such as "#17".
        int rank = (int)result.rank;
        
        parent.Find("important").gameObject.SetActive(rank <= 3);
        parent.Find("normal").gameObject.SetActive(rank > 3);
        
        if(rank <= 3)
        {
            parent.Find("important/rosette").GetComponent<Image>().sprite = medalsSprites[rank - 1];
        }
        else
        {
            parent.Find("normal/tfValue").GetComponent<Text>().text = "#" + rank;
        }
        
        leaderboard_award award = GameManager.GetLeaderboardAward(result);
        
        int prize = (int)award.amount;
        
        // Cash awards show the cash icon and any other award type the coin icon; the amount is
        // shown with group separators.
        bool prizeCash = award.type == soccer.leaderboard_award.result_type.cash;

        parent.Find("icon_cash").gameObject.SetActive(prizeCash);
        parent.Find("icon_coin").gameObject.SetActive(!prizeCash);
        parent.Find("tfPrizeAmount").GetComponent<Text>().text = StringUtils.FormatGroupSeparator((int)award.amount);
    }

    public void OnHide()
    {
    }

    /// <summary>
    /// Stats pressed throw Android's back button instead of the scene's button
    /// </summary>
    protected void OnBackButtonAction()
    {
        Signal_OnContinueRelease();
    }

    /// <summary>
    /// Pays one award per result in the list, sending cash awards to hard currency and all others
    /// to soft currency.
    /// </summary>
    private void CollectPrizes()
    {
        for ( int i = 0; i < leaderboardResultsList.Count; i++ )
        {
            leaderboard_result result = leaderboardResultsList[i];

            leaderboard_award award = GameManager.GetLeaderboardAward(result);
            int prize = (int)award.amount;
            bool prizeCash = award.type == soccer.leaderboard_award.result_type.cash;
            
            if(prizeCash)
            {
                PlayerData.Instance.AddHardCurrency(prize);
            }
            else
            {
                PlayerData.Instance.AddSoftCurrency(prize);
            }
        }
    }

    /// <summary>
    /// Collects unpaid prizes when the popup is removed without a button press, without the
    /// interface broadcast done by the continue path.
    /// </summary>
    private void OnForcedRemove()
    {
        if(!collected)
        {
            collected = true;

            CollectPrizes();

            GameManager.CheckUserInfoUpdateDataDelayed();
        }
    }

    public void Signal_OnContinueRelease()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }
        if (exiting)
        {
            return;
        }
        
        // Pays the prizes, schedules the user info update and broadcasts UpdateInterface to the
        // UIManager object and its children so currency displays refresh.
        if(!collected)
        {
            collected = true;

            CollectPrizes();
            
            GameManager.CheckUserInfoUpdateDataDelayed();

            UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
        }
        GameAudioManager.Instance.PlaySound("menu_button_collect");
        
        // The collect effect is created once under the placeholder and replayed on later presses.
        if(collectFxParticleSystem == null)
        {
            collectFxParticleSystem = Instantiate(collectFxPrefab) as ParticleSystem;
            collectFxParticleSystem.transform.SetParent(collectFxPlaceholder.transform);
            collectFxParticleSystem.transform.localPosition = Vector3.zero;
            collectFxParticleSystem.transform.localRotation = Quaternion.identity;
        }
        collectFxParticleSystem.Play();

        continueBtn.gameObject.SetActive(false); // disable collect button
        continueBtn.GetComponent<Button>().interactable = false;
        // The coroutine sets exiting at once, so further presses are ignored during the 0.75 s
        // wait.
        StartCoroutine(ClosePopupInternalDelayed(0.75f));
        
    }
    
    public void Signal_OnFacebookShareRelease()
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }
        if (exiting)
        {
            return;
        }

        // Started by name as a coroutine that collects, hides the button and waits 0.75 s before
        // closing with no extra delay.
        StartCoroutine("CollectAndShare");
    }
    
    private IEnumerator CollectAndShare()
    {
        GameAudioManager.Instance.PlaySound("click");
        
        if(!collected)
        {
            collected = true;
            
            CollectPrizes();
            UIManager.Instance.BroadcastMessage("UpdateInterface", SendMessageOptions.DontRequireReceiver);
        }
        GameAudioManager.Instance.PlaySound("menu_button_collect");
        
        continueBtn.gameObject.SetActive(false); // disable collect button
        continueBtn.GetComponent<Button>().interactable = false;
        
        yield return new WaitForSeconds(0.75f);
        
        StartCoroutine(ClosePopupInternalDelayed(0));
    }
    
    public void Signal_OnLastWeekResultsRelease(int type)
    {
        if (!UIRoot.IsInputValid)
        {
            return;
        }
        if (exiting)
        {
            return;
        }

        // The int is first cast straight to a category. The league and world result types and the
        // literal 1 are then remapped to League, World and Friends, while any other value keeps
        // the plain cast.
        UILeaderboardPopup.LeaderboardCategories category = (UILeaderboardPopup.LeaderboardCategories)type;

        if(type == (int)leaderboard_result.result_type.league)
            category = UILeaderboardPopup.LeaderboardCategories.League;
        else if(type == (int)leaderboard_result.result_type.world)
            category = UILeaderboardPopup.LeaderboardCategories.World;
        else if(type == 1)
            category = UILeaderboardPopup.LeaderboardCategories.Friends;

        GameAudioManager.Instance.PlaySound("click");
        UIRoot.Instance.ShowLeaderboardLastResultsPanel(category);
    }
    
    /// <summary>
    /// exiting is set before the wait, so input stops at once. The exit state is reached only after
    /// "entering" is cleared at the end of the delay.
    /// </summary>
    private IEnumerator ClosePopupInternalDelayed(float delay)
    {
        exiting = true;
        yield return new WaitForSeconds(delay);
        anim.SetBool("entering",false);
    }

    /// <summary>
    /// Close popup
    /// </summary>
    private void ClosePopupInternal()
    {
        // Immediate close that returns if a close is already in progress.
        if (exiting)
        {
            return;
        }
        exiting = true;
        anim.SetBool("entering", false);
    }

    private void OnPlayerAvatarReceived()
    {
        avatarImage.sprite = PlayerData.Instance.userData.avatar;
    }

    private void Update()
    {
        if (exiting)
        {
            // When the base layer reaches the exit state, the panel is removed and GameManager
            // checks for another competition prize and a league promo.
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                UIRoot.Instance.RemoveCompetitionPrizePanel();
                GameManager.Instance.CheckCompetitionPrize();
                GameManager.Instance.CheckLeaguePromo();
            }
        }
    }
}
