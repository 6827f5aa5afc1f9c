/*
 * Shows the progress of a download in progress, read each frame from the static DownloadProgress
 * on a 0–100 scale. At 100 it shows a completed message for about one second, then deactivates
 * itself. It also deactivates as soon as the internet becomes unreachable.
 */
using UnityEngine;
using UnityEngine.UI;

public class UIWaitingDownloadPopup : MonoBehaviour 
{
    static float m_fProgress = 0;
    public static float DownloadProgress
    {
        get { return m_fProgress; }
        set { m_fProgress = value; }
    }

    [SerializeField]
    Text DownloadingText;
    [SerializeField]
    Text DownloadingProgressText;
    [SerializeField]
    UIBar DownloadingBar;

    float fakeTime;

    void Start()
    {
        DownloadingText.text = LocalizationManager.Instance.GetLocaleString("menu_updating") + " ...";
    }

    void OnEnable()
    {
        DownloadingBar.SetValue(0, 100);
        DownloadingProgressText.text = "0%";
    }


    void Update()
    {
        if (UnityEngine.Application.internetReachability == NetworkReachability.NotReachable)
        {
            gameObject.SetActive(false);
            return;
        }

        // Rounds up, so 49.2 becomes 50. The value 50 leaves both the bar and the text unchanged.
        int percentage = Mathf.CeilToInt(DownloadProgress);

        //Coming from last shared downloader. it should already be a 50 when when entering here
        if (percentage != 50)
            DownloadingBar.SetValue(percentage, 100);

        if (percentage >= 100)
        {
            fakeTime += Time.deltaTime;
            DownloadingProgressText.text = LocalizationManager.Instance.GetLocaleString("tutorial_completed");
            
            // fakeTime adds up frame time only while progress is at or above 100, so the completed
            // text stays for about one second.
            if ( fakeTime >= 1f)
            {
                fakeTime = -1;
                gameObject.SetActive(false);
            }
        }
        else
        {
            if (percentage != 50)
                DownloadingProgressText.text = percentage + "%";
        }
    }
}
