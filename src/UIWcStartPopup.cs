/*
 * Start popup for the world championship event: after the base OnShow, the active event's
 * customEventTag chooses the stage label text, blank for unknown tags, and the back button closes
 * the popup like the close button does.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWCStartPopup : UISpecialEventStartPopup
{
    [SerializeField]
    private LocalizedText stageLabel;

    protected override void OnShow(UIPopup popup)
    {
        base.OnShow(popup);

        string tag = Manager<SpecialEventsManager>.Get().GetActiveEvent(false).thisEvent.customEventTag;
        if (tag == "world_group_phase")
        {
            stageLabel.SetLocalizationId("world_group_phase");
        }
        else if (tag == "world_final_phase")
        {
            stageLabel.SetLocalizationId("world_final_phase");
        }
        else
        {
            stageLabel.text = string.Empty;
        }
    }

    protected void OnBackButtonAction()
    {
        Signal_OnCloseRelease();
    }

}
