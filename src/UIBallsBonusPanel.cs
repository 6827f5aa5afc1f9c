/*
 * Shows a popup describing the standard, premium and VIP ball bonuses. OnShow fills the texts and
 * restarts the entry animation. Hide or the back button sets "entering" to false, and Update
 * removes the panel through UIRoot once the animator's base layer reaches PopupStart.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIBallsBonusPanel : MonoBehaviour
{
    public Text tfTitle;

    //Balls STANDARD BONUS
    public Text standardValue, standardTitle, standardDesc;

    //Balls PREMIUM BONUS
    public Text premiumValue, premiumTitle, premiumDesc;

    //Balls VIP BONUS
    public Text vipValue, vipTitle, vipDesc;

    //BUTTONS
    public Button btClose;

    public Animator anim;

    /// <summary>
    /// Compared in Update against the full path hash of the base layer's current state.
    /// </summary>
    static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
    /// <summary>
    /// Set on close and cleared in OnShow; it stops repeated close requests from changing the
    /// animator again.
    /// </summary>
    private bool exiting = false;

    public void OnShow()
    {
        tfTitle.text = LocalizationManager.Instance.GetLocaleString("balls_bonus_title");
        SetupCategoryDescription();

        anim.Play("PopupStart");//this is to restart the animation 
        anim.SetBool("entering", true);

        exiting = false;
    }

    public void SetupCategoryDescription()
    {
        BallsManager ballsManager = Manager<BallsManager>.Get();

        // Categories 0, 1 and 2 are cast to the enum and mapped to the standard, premium and VIP
        // text fields in that order.
        for(int i = 0; i < 3 ; i++)
        {
            BallJsonData.BallCategory ballCategory = (BallJsonData.BallCategory)i;

            int collectedBallsCategory = ballsManager.GetCollectedBallsOfCategory(ballCategory).Count;
            int maxBallsCategory = ballsManager.GetBallListByCategory(ballCategory).Count;

            float currentBonusValue = ballsManager.BallBonusesValues[ballCategory];

            BallCategoryBonus ballBonus = ConfigurationManager.Instance.ballsBonusDictionary[ballCategory];

            Text bonusValueText = i == 0 ? standardValue : i == 1 ? premiumValue : vipValue;
            Text description = i == 0 ? standardDesc : i == 1 ? premiumDesc : vipDesc;
            Text bonusTitleText = i == 0 ? standardTitle : i == 1 ? premiumTitle : vipTitle;

            // The key is built from the lowercased prize name, as "balls_<prize>_bonus". "$"
            // becomes the current bonus value, and then every "-" is removed, so a value of -5
            // displays as 5.
            bonusValueText.text = LocalizationManager.Instance.GetLocaleString("balls_" + ballBonus.prize.ToString().ToLower() + "_bonus");
            bonusValueText.text = bonusValueText.text.Replace("$", currentBonusValue.ToString());
            bonusValueText.text = bonusValueText.text.Replace("-", string.Empty);

            description.text = LocalizationManager.Instance.GetLocaleString("balls_" + ballBonus.prize.ToString().ToLower() + "_bonus_descr");
            // Here "$" becomes the bonus step rather than the current value.
            description.text = description.text.Replace("$", ballBonus.Step.ToString());

            bonusTitleText.text = LocalizationManager.Instance.GetLocaleString("balls_" + ballBonus.prize.ToString().ToLower() + "_bonus_title");

        }
    }

    public void Hide()
    {
        ClosePopupInternal();
    }

    public void OnHide()
    {
    }

    public void OnBackButtonAction()
    {
        ClosePopupInternal();
    }

    private void ClosePopupInternal()
    {
        // The sound and the error panel removal run on every call, even when the popup is already
        // exiting.
        GameAudioManager.Instance.PlaySound("click");
        UIRoot.Instance.RemoveNetworkErrorPanel();
        if (exiting)
        {
            return;
        }

        exiting = true;
        anim.SetBool("entering", false);
    }

    private void Update()
    {
        if (exiting)
        {
            // Checked every frame until the exit transition brings the base layer back to
            // PopupStart.
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                UIRoot.Instance.RemoveBallsBonusPanel();
            }
        }
    }
}
