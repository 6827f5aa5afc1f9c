/*
 * Shows a popup offering one more bag after a bag is opened, either as a discounted promo product
 * or at its regular price. The static Setup stores the bag category, and OnShow later reads it to
 * pick the product, fill the price and icon texts and start the enter animation. The buy and close
 * handlers pass control to GameManager or to the active UIOpenBagPage. Both start the exit through
 * ClosePopupInternal, which sets the exiting flag. Update then polls the animator and asks UIRoot
 * to remove the panel once the PopupStart state is current.
 */
using DALTETEC.Core;
using UnityEngine;
using UnityEngine.UI;

public class UIPromoBagPropose : MonoBehaviour
{
    public Text tfTitle;
    public Text tfDiscount;
    public Text tfPreviousPrice;
    public Image previousCashIcon;
    public Image previousGoldIcon;
    public RectTransform lineRectTransform;
    public Text tfPrice;
    public Image cashIcon;
    public Image goldIcon;
    public Button buyBtn;
    public Button closeBtn;
    public Text tfBuy;
    public Animator anim;
    public Image iconProduct;
    public GameObject discountRoot;
    public RectTransform priceRootRectTransform;

    private bool exiting;
    /// <summary>
    /// Exit is detected by the animator being in the PopupStart state, the same state OnShow plays
    /// on entry; Update compares the current full path hash against this value.
    /// </summary>
    private static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");
    /// <summary>
    /// Static and set by Setup, so it is shared by every instance and must be assigned before
    /// OnShow runs.
    /// </summary>
    private static BagData.BagCategory bagCategory;
    private ProductData productData;
    /// <summary>
    /// Strike-through line width per character of the previous price text, kept between the min and
    /// max widths below.
    /// </summary>
    private float rowWidthMult = 15.0f;
    private float minRowWidth = 20.0f;
    private float maxRowWidth = 200.0f;
    private bool withDiscount = true;

    public static void Setup(BagData.BagCategory _bagCategory)
    {
        bagCategory = _bagCategory;
    }

    public void OnShow()
    {
        // The discount is decided on each show: the promo product is used only when the AB tests
        // report promo bags available for this category's bag id.
        withDiscount = true;
        if(!SoccerABTests.Instance.ArePromoBagsAvailable(ConfigurationManager.Instance.GetBagInfo(bagCategory).id))
        {
            withDiscount = false;
        }

        if(SoccerAnalyticsEvents.Instance != null)
        {
            SoccerAnalyticsEvents.Instance.OnUIPromoBagProposeEnter();
        }

        discountRoot.SetActive(withDiscount);
        // Without the discount block the price row moves up from y -40 to y -10, keeping its x.
        priceRootRectTransform.localPosition = withDiscount ? new Vector3(priceRootRectTransform.localPosition.x,-40,0) : new Vector3(priceRootRectTransform.localPosition.x,-10,0);

        if (withDiscount)
        {
            string promoProductId = "promo_bag_common";
            // Each promo category maps to its own promo product, switched to the AB-test variant
            // when that product is under test; any other category keeps promo_bag_common.
            switch (bagCategory)
            {
                case BagData.BagCategory.commonPromo:
                    promoProductId = "promo_bag_common";
                    if(SoccerABTests.Instance != null && SoccerABTests.Instance.IsBagABTested(promoProductId))
                    {
                        promoProductId = "promo_bag_common_abtest";
                    }
                    break;
                case BagData.BagCategory.premiumPromo:
                    promoProductId = "promo_bag_premium";
                    if (SoccerABTests.Instance != null && SoccerABTests.Instance.IsBagABTested(promoProductId))
                    {
                        promoProductId = "promo_bag_premium_abtest";
                    }
                    break;
                case BagData.BagCategory.vipPromo:
                    promoProductId = "promo_bag_vip";
                    if (SoccerABTests.Instance != null && SoccerABTests.Instance.IsBagABTested(promoProductId))
                    {
                        promoProductId = "promo_bag_vip_abtest";
                    }
                    break;
                default:
                    break;
            }

            productData = ConfigurationManager.Instance.GetProductInfo(promoProductId);
        }
        else
        {
            string productId = "bag_common";
            // Only premium and vip map to their own products; every other category, promo ones
            // included, falls back to bag_common.
            switch (bagCategory)
            {
                case BagData.BagCategory.premium:
                    productId = "bag_premium";
                    break;
                case BagData.BagCategory.vip:
                    productId = "bag_vip";
                    break;
                default:
                    break;
            }

            productData = ConfigurationManager.Instance.GetProductInfo(productId);
        }

        // Any currency other than cash is shown with the gold icons.
        bool isCash = productData.currency.Equals("cash");

        tfTitle.text = LocalizationManager.Instance.GetLocaleString("openbag_onemore");
        tfBuy.text = LocalizationManager.Instance.GetLocaleString("menu_buy").ToUpper();
        cashIcon.gameObject.SetActive(isCash);
        goldIcon.gameObject.SetActive(!isCash);
        tfPrice.text = StringUtils.FormatGroupSeparator(productData.price);
        iconProduct.sprite = Manager<UIData>.Get().GetBagSprite(productData.id);
        // The icon rect takes the sprite's pixel size, so bag art of different sizes is not
        // stretched.
        iconProduct.GetComponent<RectTransform>().sizeDelta = new Vector2(iconProduct.sprite.rect.width, iconProduct.sprite.rect.height);

        if (withDiscount)
        {
            string tmpString = LocalizationManager.Instance.GetLocaleString("menu_discount_perc");
            // The localized string carries a $ placeholder, which is replaced by the product's
            // free percentage.
            tmpString = tmpString.Replace("$", productData.freePercentage.ToString());
            tfDiscount.text = tmpString;
            tfPreviousPrice.text = StringUtils.FormatGroupSeparator(productData.previousPrice);
            previousCashIcon.gameObject.SetActive(isCash);
            previousGoldIcon.gameObject.SetActive(!isCash);

            // Example: a 5-character previous price gives 5 * 15 = 75; 1 character gives 15,
            // raised to 20; 14 characters give 210, capped at 200.
            float rowWidth = Mathf.Clamp(tfPreviousPrice.text.Length * rowWidthMult, minRowWidth, maxRowWidth);
            lineRectTransform.sizeDelta = new Vector2(rowWidth, 2);
        }

        // The buttons are re-enabled here because an affordable purchase hides them before
        // closing.
        buyBtn.gameObject.SetActive(true);
        closeBtn.gameObject.SetActive(true);
        GameAudioManager.Instance.PlaySound("menu_congratulation_panel");

        anim.Play("PopupStart");
        anim.SetBool("entering", true);
        exiting = false;
    }

    protected void OnBackButtonAction()
    {
        Signal_OnCloseRelease();
    }

    public void Signal_OnBuyRelease()
    {
        GameAudioManager.Instance.PlaySound("click");

        // close only if the player can afford the bag
        CostData costData = ConfigurationManager.Instance.GetProductCost(productData.id);
        // Both buttons are hidden before the instant close so they can't fire again during the
        // exit. When the player cannot afford the cost, the popup stays open, yet BuyBag is still
        // called and BoughtAPromoBag is still set from the discount state.
        if (PlayerData.Instance.CanAfford(costData.currencyType, costData.cost))
        {
            buyBtn.gameObject.SetActive(false);
            closeBtn.gameObject.SetActive(false);
            ClosePopupInternal(true);
        }

        GameManager.Instance.BuyBag(bagCategory);
        GameManager.Instance.BoughtAPromoBag = withDiscount;
    }

    public void Signal_OnCloseRelease()
    {
        GameAudioManager.Instance.PlaySound("click");
        ClosePopupInternal();

        // The active page is looked up after the close has started; if it has no UIOpenBagPage,
        // neither branch calls it.
        UIOpenBagPage openBagPage = UIManager.Instance.ActivePage.GetComponent<UIOpenBagPage>();

        // The static flag marks a popup opened from the back button. It is cleared before
        // forwarding so the next close takes the normal path, and the back action is then passed
        // on to the open bag page.
        if(UIOpenBagPage.promoBagFromBackButton)
        {
            UIOpenBagPage.promoBagFromBackButton = false;

            if (openBagPage != null)
            {
                openBagPage.Signal_OnBackRelease();
            }
        }
        else
        {
            if(openBagPage != null)
            {
                openBagPage.OnClosePromoBagPropose();
            }
        }
    }

    private void ClosePopupInternal(bool bInstant = false)
    {
        // This guard makes repeated close calls harmless once the exit has started.
        if (exiting) return;

        exiting = true;
        anim.SetBool("entering", false);

        if (bInstant)
        {
            // An instant close jumps to 99% of PopupStart on layer 0, so Update sees the exit hash
            // without waiting for the normal transition.
            anim.Play(pageExitId, 0, 0.99f);
        }
    }

    void Update()
    {
        // Self-destruct once the exit animation is reached
        if (exiting)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                UIRoot.Instance.RemovePromoBagProposePanel();
            }
        }
    }

}
