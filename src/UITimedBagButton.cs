/*
 * Drives a menu button that shows the timed bag state. Setup picks one appearance in priority
 * order: a ready bag, a bag being opened, bags waiting to be unlocked, a ready free-coins bonus,
 * or otherwise a timer. For the chosen case it sets the label, background colour and icons.
 * UpdateText refreshes the countdowns between Setup calls, using the flags that Setup cached. The
 * release handler routes to the bag opening page, the shop or the timed bags panel. Awake must run
 * before either method, because it finds the label.
 */
using System;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class UITimedBagButton : MonoBehaviour
{
    public UnityEngine.UI.Button button;
    public Image bg;
    public Image bagIcon;

    public Image currencyIconBig;
    public Image currencyIconSmall;

    private Text tfLabel;
    /// <summary>
    /// Cached by Setup and read by UpdateText; UpdateText can flip isBonusReady to true when the
    /// bonus timer runs out.
    /// </summary>
    private bool isBonusReady;
    private bool thereAreBags;
    private bool thereAreBagsReady;

    private UIPlayAnimWithFrequence playAnimWithFrequence;

    private GameObject parentUiElement;

    //control default clicks, directly to gameMenu without the playPage // this implies the button pressed
    public static bool pressed = false;


    public void Setup()
    {
        TimedBagManager instance = Manager<TimedBagManager>.Get();

        string label = String.Empty;
        isBonusReady = GameManager.Instance.IsFreeCoinsBonusReady(false);

        // Miramos cuantos bolsos tenemos
        int fullSlots = Manager<TimedBagManager>.Get().FullSlotsNumber();
        thereAreBags = fullSlots > 0;
        // The big currency icon shows only when no bags are held; the small one shows only when
        // bags are held and the bonus is ready.
        currencyIconBig.gameObject.SetActive(!thereAreBags);
        currencyIconSmall.gameObject.SetActive(thereAreBags && isBonusReady);

        bagIcon.gameObject.SetActive(thereAreBags);

        // Actualizamos el temporizador correspondiente
        thereAreBagsReady = instance.IsThereBagReady();
        if (thereAreBagsReady) // Hay algun bolso Ready, pintar Ready!!
        {
            label = "timed_bag_ready";
            tfLabel.text = LocalizationManager.Instance.GetLocaleString(label);
            bg.color = new Color32(0, 255, 65, 255);

            List<TimedBag> bags = Manager<TimedBagManager>.Get().BagsSlots;
            int cat = (int)BagData.BagCategory.bronze;
            // Picks the highest category among ready bags, starting from bronze and skipping empty
            // slots; for example, ready bronze and gold bags give the gold sprite.
            for (int i = 0; i < bags.Count; i++)
            {
                if (bags[i] == null || bags[i].data == null) { continue; }

                if (bags[i].state == TimedBag.TimedBagState.ready)
                {
                    if ((int)bags[i].data.Category >= cat)
                    {
                        cat = (int)bags[i].data.Category;
                    }
                }
            }

            bagIcon.sprite = Manager<UIData>.Get().GetTimedBadSprite((BagData.BagCategory)cat);
        }
        else if (instance.IsThereBagOpening()) // Miramos nuevo bolso en apertura
        {
            // A countdown of the opening bag's timer on a red background, with that bag's category
            // sprite.
            tfLabel.text = UIRoot.SecondsToTimeString(Manager<TimedBagManager>.Get().CurrentOpeningBagTimer());
            bg.color = new Color32(242, 60, 60, 255);
            bagIcon.sprite = Manager<UIData>.Get().GetTimedBadSprite(Manager<TimedBagManager>.Get().getCurrentOpeningBag().data.Category);
        }
        else if (thereAreBags)
        {
            bg.color = new Color32(184, 255, 255, 255);
            label = "timed_bag_unlock";
            tfLabel.text = LocalizationManager.Instance.GetLocaleString(label);

            List<TimedBag> bags = Manager<TimedBagManager>.Get().BagsSlots;
            int cat = (int)BagData.BagCategory.bronze;
            // Here every held bag counts, whatever its state, and the highest category wins.
            for (int i = 0; i < bags.Count; i++)
            {
                if (bags[i] == null || bags[i].data == null) { continue; }

                if ((int)bags[i].data.Category > cat)
                {
                    cat = (int)bags[i].data.Category;
                }
            }

            bagIcon.sprite = Manager<UIData>.Get().GetTimedBadSprite((BagData.BagCategory)cat);
        }
        else if (isBonusReady) // Logica comprueba si hay bonus ready
        {
            label = "menu_collect_now";
            tfLabel.text = LocalizationManager.Instance.GetLocaleString(label);
            bg.color = new Color32(64, 255, 95, 255);
        }
        else
        {
            // Neither bags nor a bonus are flagged in this case, so the next UpdateText call
            // replaces this text with the free-coins countdown.
            tfLabel.text = UIRoot.SecondsToTimeString(Manager<TimedBagManager>.Get().CurrentOpeningBagTimer());
            bg.color = new Color32(45, 150, 240, 255);
        }
    }

    // Update del texto, si es que lo hay
    public void UpdateText()
    {
        // For held bags the countdown updates only while none is ready and the timer is positive;
        // a ready label stays as Setup left it.
        if (thereAreBags)
        {
            if (!thereAreBagsReady)
            {
                float timer = Manager<TimedBagManager>.Get().CurrentOpeningBagTimer();
                if (timer > 0)
                    tfLabel.text = UIRoot.SecondsToTimeString(timer);
            }
        }
        else if (!isBonusReady) // Logica comprueba si hay bonus ready
        {
            tfLabel.text = UIRoot.SecondsToTimeString(GameManager.Instance.TimeToNextFreeCoinsBonus());
            // When the bonus timer reaches zero, the button switches to the collect state and sets
            // isBonusReady, so later calls stop rewriting the text.
            if (GameManager.Instance.TimeToNextFreeCoinsBonus() <= 0)
            {
                tfLabel.text = LocalizationManager.Instance.GetLocaleString("menu_collect_now");
                bg.color = new Color32(64, 255, 95, 255);
                isBonusReady = true;
            }
        }
    }


    private void Signal_onNormal(ButtonStateSwapper buttonStateSwapper)
    {
        // The periodic animation runs in the normal and hover states and is stopped when the
        // button is disabled.
        playAnimWithFrequence.enabled = true;
    }

    private void Signal_onOver(ButtonStateSwapper buttonStateSwapper)
    {
        playAnimWithFrequence.enabled = true;
    }

    private void Signal_onDisabled(ButtonStateSwapper buttonStateSwapper)
    {
        playAnimWithFrequence.enabled = false;
    }

    public void Signal_OnTimedBagsRelease()
    {
        // Three guards: inputs enabled, input valid, and the main page not already exiting.
        if (!UIRoot.InputsEnabled)
        {
            return;
        }

        if (!UIRoot.IsInputValid)
        {
            return;
        }

        if(UIRoot.Instance.MainPage.exiting)
        {
            return;
        }
        pressed = true;
        

        GameAudioManager.Instance.PlaySound("click", false);


        TimedBagManager timedBagManager = Manager<TimedBagManager>.Get();

        if (timedBagManager.IsThereBagReady())
        {
            // A ready bag takes priority. UIManager switches to OpenBagPage and GameManager is
            // notified in the same call, with no exit animation in between.
            TimedBag bag = timedBagManager.getCurrentReadyBag();
            
            UIShopPopup.SelectedBagCategory = bag.data.Category;

            // FTUE -> Vip chest should be the first chest the player can open.
            UIShopPopup.SelectedBagCategory = BagData.BagCategory.vip;
            UIManager.Instance.GoToPage("OpenBagPage");
            GameManager.Instance.OnChangingToPage("OpenBagPage", false);
        }
        else if (timedBagManager.IsThereBagOpening())
        {
            TimedBag bag = timedBagManager.getCurrentOpeningBag();
            // When the player cannot afford the bag's MaxPriceToOpen in hard currency, the shop
            // opens on its "Cash" area, not flagged as opened from the footer, and the bag page is
            // not reached.
            if (!PlayerData.Instance.CanAfford(CostData.CurrencyType.HardCurrency, bag.data.MaxPriceToOpen()))
            {
                UIShopScrollerPage.areaToBeShownAtStartup = "Cash";
                UIShopScrollerPage.shopOpenedFromFooter = false;
                UIManager.Instance.PushPopup("ShopScrollerPage");
                return;
            }

            UIShopPopup.SelectedBagCategory = bag.data.Category;

            // FTUE -> Vip chest should be the first chest the player can open.
            UIShopPopup.SelectedBagCategory = BagData.BagCategory.vip;
            UIManager.Instance.GoToPage("OpenBagPage");
            GameManager.Instance.OnChangingToPage("OpenBagPage", false);
        }
        else
        {
            // With no bag ready or opening, the timed bags panel is shown instead.
            UIRoot.Instance.ShowTimedBagsPanel();
        }
    }

    void Awake()
    {
        // Finds the child named "tfLabel"; Setup and UpdateText both write to it, so this must run
        // first.
        tfLabel = transform.Find("tfLabel").GetComponent<Text>();

        playAnimWithFrequence = GetComponent<UIPlayAnimWithFrequence>();
    }
}
