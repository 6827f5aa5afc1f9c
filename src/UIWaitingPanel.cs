/*
 * Shows a waiting message with a spinner, optionally fading in after a delay. Setup stores the
 * text, the delay and the background choice, and OnShow applies them. Update counts the delay down
 * and then fades the CanvasGroup in. The active page is told through SendMessage when the panel
 * appears and when it is removed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWaitingPanel : MonoBehaviour 
{
    public Text tfFeedback;
    public GameObject loadingIcon;

	/// <summary>
	/// Static, so the text set by Setup is shared by every instance. OnShow shows whatever value
	/// was set last.
	/// </summary>
	public static string str;

    private bool firstInitDone;
    private bool isVisible;
    private float visibilityDelay;

    private CanvasGroup myCanvasGroup;

    public GameObject BGObject;

    public void Setup(string _str, bool showBG, float visibilityDelay = 0f)
    {
        this.visibilityDelay = visibilityDelay;
        str = _str;
        if (BGObject != null)
        {
            BGObject.SetActive(showBG);
        }
    }

    public void OnShow()
    {
        if(!firstInitDone)
        {
            // The CanvasGroup is looked up once. Without one, the panel shows at once and the fade
            // in Update is skipped.
            myCanvasGroup = GetComponent<CanvasGroup>();
            firstInitDone = true;
        }

        if(myCanvasGroup != null)
        {
            // A positive delay starts the panel fully transparent, so it stays invisible until
            // Update has counted the delay down.
            if (visibilityDelay <= 0f)
            {
                myCanvasGroup.alpha = 1f;
            }
            else
            {
                myCanvasGroup.alpha = 0f;
            }
        }

        isVisible = true;

        tfFeedback.text = str;

        if (UIManager.Instance.ActivePage != null)
		    UIManager.Instance.ActivePage.SendMessage("OnWaitingPanelAppeared", SendMessageOptions.DontRequireReceiver);
    }

    public void OnHide()
    {
        UIManager UIManager = UIManager.Instance;
        // A shop scroller popup in front has its particles cleared before the panel goes away.
        if(UIManager.FrontPopup != null && UIManager.FrontPopup.name == "ShopScrollerPage")
        {
            UIManager.FrontPopup.GetComponent<UIShopScrollerPage>().ClearAllParticles();
        }

        if (UIManager.ActivePage != null)
            UIManager.ActivePage.SendMessage("OnWaitingPanelRemoved", SendMessageOptions.DontRequireReceiver);

        isVisible = false;
        // The delay is reset on hide and on disable, so a later OnShow without a fresh Setup call
        // appears at once.
        visibilityDelay = 0f;
    }

    void OnDisable()
    {
        isVisible = false;
        visibilityDelay = 0f;
    }

    void Update()
    {
        if(myCanvasGroup != null && isVisible && myCanvasGroup.alpha < 1f)
        {
            if (visibilityDelay > 0f)
            {
                visibilityDelay -= Time.deltaTime;
            }
            else
            {
                // Fades in at 8 alpha per second, so it reaches full opacity in about 0.125
                // seconds. Example: with a delay of 0.5 the panel stays hidden for half a second,
                // then is fully visible roughly 0.125 seconds later.
                myCanvasGroup.alpha += Time.deltaTime * 8f;
                if (myCanvasGroup.alpha > 1f)
                {
                    myCanvasGroup.alpha = 1f;
                }
            }
        }

        if (loadingIcon.activeInHierarchy)
        {
            UIRoot.loadingRotZ += (TimeManager.Instance.MasterSource.DeltaTime * 150f) % 360f;
            loadingIcon.transform.eulerAngles = new Vector3(0, 0, -UIRoot.loadingRotZ);
        }
    }
}
