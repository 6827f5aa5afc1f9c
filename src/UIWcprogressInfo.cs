/*
 * Auto info popup that UIWCProgressPage creates when it is first shown. OnShow sets the title, the
 * stage label from the tag and the ticket icon, then plays the enter animation. Closing follows
 * the same pattern as UIWCInfoPopup: it sets exiting and clears "entering", and Update waits for
 * the hashed animator state, then asks the active page to destroy this popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWCprogressInfo : MonoBehaviour {

    [SerializeField]
    protected Animator anim;

    [SerializeField]
    private LocalizedText groupPhaseTf;

    [SerializeField]
    private LocalizedText titleTf;

    [SerializeField]
    Image ticketImage;

    bool exiting = false;

    public void OnShow(string nameId, string tag)
    {
        titleTf.SetLocalizationId(nameId);

        if (tag == "world_group_phase")
        {
            groupPhaseTf.SetLocalizationId("world_group_phase");
        }
        else if (tag == "world_final_phase")
        {
            groupPhaseTf.SetLocalizationId("world_final_phase");
        }
        else
        {
            groupPhaseTf.text = string.Empty;
        }

        anim.Play("PopupStart");
        anim.SetBool("entering", true);

        GameAudioManager.Instance.PlaySound("menu_panel");

        ticketImage.sprite = Manager<UIData>.Get().GetSpecialEventTicketIcon();

        exiting = false;
    }

    public void Signal_OnCloseRelease()
    {
        GameAudioManager.Instance.PlaySound("click");
        ClosePopupInternal();
    }

    void ClosePopupInternal()
    {
        if (exiting)
        {
            return;
        }
        exiting = true;
        anim.SetBool("entering", false);
    }

    static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

    private void Update()
    {
        if (exiting)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                UIWCProgressPage page = Manager<UIManager>.Get().ActivePage.GetComponent<UIWCProgressPage>();
                // If the active page has no UIWCProgressPage component, nothing destroys the popup
                // here.
                if (page != null)
                {
                    page.Signal_OnAutoInfoPopupClose();
                }
            }
        }
    }
}
