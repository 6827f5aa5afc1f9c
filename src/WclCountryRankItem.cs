/*
 * Shows one country row of a leaderboard inside a smart scroller and rebinds whenever the row's
 * index changes. Rows showing the user's country listen for scored points to animate their total,
 * and they supply move animations whose lengths the controller waits for.
 */
using UI.SmartScroller;
using UnityEngine;
using UnityEngine.UI;

public class WclCountryRankItem : SScrollItem
{
    public Text title;
    public Text rank;
    public AnimatedTextUpdater points;
    public Image flag;

    public Image bg;
    public Image bg2;
    public Animation animation;
    public string[] moveAnims;

    private soccer.leaderboard_country_entry countryData;

    public override void OnItemIndexChanged(int newIndex)
    {
        base.OnItemIndexChanged(newIndex);
        countryData = Manager<WclManager>.Get().GetLeadearboardCountryAt(newIndex);
        if (countryData == null)
        {
            gameObject.SetActive(false);
        }
        else
        {
            // Removing before adding keeps a recycled row from subscribing twice, and it stays
            // subscribed only while it shows the user's country.
            Manager<WclManager>.Get().OnUserScoredPoints -= OnUserScoredPoints;
            if (countryData.country_code == Manager<WclManager>.Get().userCountry.country_code)
            {
                Manager<WclManager>.Get().OnUserScoredPoints += OnUserScoredPoints;
            }

            bool isUserCountry = countryData.country_code == Manager<WclManager>.Get().userCountry.country_code;
            // bg is shown for other countries and bg2 for the user's.
            if (bg.gameObject.activeSelf == isUserCountry)
            {
                bg.gameObject.SetActive(!isUserCountry);
            }

            if (bg2.gameObject.activeSelf != isUserCountry)
            {
                bg2.gameObject.SetActive(isUserCountry);
            }

            flag.sprite = Manager<UIData>.Get().GetCountryFlagSprite(countryData.country_code);
            // Index 0 shows "#1".
            rank.text = "#" + (newIndex + 1);
            title.text = LocalizationManager.Instance.GetLocaleString(countryData.country_code);
            points.SetIntegerCounter((int) countryData.winnings);
            points.transform.localScale = Vector3.one;
            // moveAnims holds the moving start clip at 0, the moving end clip at 1 and the rebind
            // clip at 2.
            animation.Play(moveAnims[2]);
        }
    }

    public override float OnItemMoving(bool moving)
    {
        var anim = animation[moveAnims[moving ? 0 : 1]];
        anim.normalizedTime = 0;
        animation.Play(anim.name);

        // The controller waits this clip length before and after sliding the row.
        return animation[anim.name].clip.length;
    }

    private void OnUserScoredPoints(int extraPoints)
    {
        if (gameObject.activeInHierarchy)
        {
            // Animates to the stored winnings plus the new points, only while the row is visible.
            AnimateToValue((int) countryData.winnings + extraPoints);
        }
    }

    private void OnDestroy()
    {
        if (Manager<WclManager>.Get() != null)
        {
            Manager<WclManager>.Get().OnUserScoredPoints -= OnUserScoredPoints;
        }
    }

    private void AnimateToValue(int value)
    {
        points.AnimateIntegerCounter(value, 0f);
    }

    public void OnItemClick()
    {
        if (UIRoot.inputsEnabled && UIRoot.IsInputValid)
        {
            UIManager.Instance.PushPopup("WclTopContributorsPopup");
            DispatchClickEvent(id);
        }
    }
}
