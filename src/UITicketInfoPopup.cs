/*
 * Plays an info popup's enter and exit through an Animator and removes it from UIManager once the
 * exit reaches its end state. Closing only clears the "entering" parameter and sets a flag; Update
 * then polls the base layer until the end state's hash matches.
 */
using UnityEngine;

public class UITicketInfoPopup : MonoBehaviour
{
    public Animator anim;

    bool exiting = false;

    /// <summary>
    /// Hash of the full state path, computed once and compared against the current state every
    /// frame while exiting.
    /// </summary>
    public static int pageExitId = Animator.StringToHash("Base Layer.PopupExitEnd");

    protected void OnBackButtonAction()
    {
        Signal_BtQuitRelease();
    }

    void OnEnter(UIPopup popup)
    {
        anim.Play("PopupEnter", 0, 0.1f);
        anim.SetBool("entering", true);

        exiting = false;

        GameAudioManager.Instance.PlaySound("menu_panel", false);
    }

    public void Signal_BtQuitRelease()
    {
        GameAudioManager.Instance.PlaySound("click", false);
        ClosePopupInternal();
    }

    void ClosePopupInternal()
    {
        // A second close while already exiting is ignored, so the sound and pop are not repeated.
        if (exiting) return;
        GameAudioManager.Instance.PlaySound("menu_panel", false);
        exiting = true;
        anim.SetBool("entering", false);
    }

    void Update()
    {
        if (exiting)
        {
            //check de la animacio pla que provoca el tancament 
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
                UIManager.Instance.PopPopup();
        }
    }

}
