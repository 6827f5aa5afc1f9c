/*
 * Asks the player to confirm leaving a match, with texts chosen by gameplay type. OnEnter fills
 * the localized texts and plays the enter animation. Each button starts the exit, and Quit also
 * sets a flag. Update waits for the animator to reach PopupStart, then removes the panel, pops the
 * popup and aborts the match only if Quit was pressed.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIQuitConfirmPopup : MonoBehaviour
{
    public Text tfDescr;
    public Text tfQuit;
    public Text tfKeepPlaying;
    public Text tfTitle;
    public Animator anim;

    public static int pageExitId = Animator.StringToHash("Base Layer.PopupStart");

    private bool exiting = false;
    private bool quit = false;

    protected void OnBackButtonAction()
    {
        // Back acts like Keep Playing, so it never aborts the match.
        Signal_BtKeepPlayingRelease();
    }

    private void OnEnter(UIPopup popup)
    {
        // Tutorial, Practice and MiniGame share the practice wording; all other gameplay types get
        // the match wording.
        bool isTutorOrPractice = GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Tutorial ||
            GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Practice ||
            GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.MiniGame;

        tfDescr.text = isTutorOrPractice ? LocalizationManager.Instance.GetLocaleString("quitconfirm_descr_practice") : LocalizationManager.Instance.GetLocaleString("quitconfirm_descr");
        tfQuit.text = isTutorOrPractice ? LocalizationManager.Instance.GetLocaleString("quitconfirm_quit") : LocalizationManager.Instance.GetLocaleString("quitconfirm_quit_match");
        tfKeepPlaying.text = LocalizationManager.Instance.GetLocaleString("quitconfirm_keep_playing");
        tfTitle.text = LocalizationManager.Instance.GetLocaleString("quitconfirm_quit");
        GameAudioManager.Instance.PlaySound("menu_panel");

        // Starting at normalized time 0.1 skips the first tenth of PopupEnter.
        anim.Play("PopupEnter", 0, 0.1f);
        anim.SetBool("entering", true);
        exiting = false;
        // Both flags are reset, so a reused popup starts neither exiting nor quitting.
        quit = false;

    }

    public void Signal_BtQuitRelease()
    {
        quit = true;
        GameAudioManager.Instance.PlaySound("click");
        ClosePopupInternal();
    }

    public void Signal_BtKeepPlayingRelease()
    {
        GameAudioManager.Instance.PlaySound("click");
        ClosePopupInternal();
    }

    public void Signal_BtUnPauseRelease()
    {
        GameAudioManager.Instance.PlaySound("click");
        ClosePopupInternal();
    }

    private void ClosePopupInternal()
    {
        // This guard stops a second button press from replaying the sound or re-triggering the
        // exit.
        if (exiting) return;

        GameAudioManager.Instance.PlaySound("menu_panel");
        exiting = true;
        anim.SetBool("entering", false);
    }

    void Update()
    {
        // Self-destruct once the exit animation is reached
        if (exiting)
        {
            if (anim.GetCurrentAnimatorStateInfo(0).fullPathHash == pageExitId)
            {
                UIRoot.Instance.RemoveContinuePlayPanel();
                UIManager.Instance.PopPopup();

                if (quit)
                {
                    GameManager.Instance.OnAbortMatch("quit");
                }
            }
        }
    }
}
