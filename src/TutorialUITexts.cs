/*
 * Slides a tutorial text panel between a hidden height yOut and a shown height yIn with sine
 * easing, fading its background between clear and its original colour. Update drives the motion:
 * visible picks the direction, and animationTime rises from 0 to animationDuration going in and
 * falls back to 0 going out. ShowText while the panel is partly or fully in queues the text; the
 * panel slides out first, swaps the text, then slides back in.
 */
using UnityEngine;
using UnityEngine.UI;

public class TutorialUITexts : MonoBehaviour
{
    public RectTransform TextPanel;
    public Image Bg;
    public Text textField;

    public float yOut;
    public float yIn;
    public float animationDuration;

    private bool visible;
    private string pendingText;
    private float animationTime;
    private Color bg_fullcolor;

    public void ShowText(string text)
    {
        this.gameObject.SetActive(true);

        // The panel counts as fully out only at or above yOut; Update treats positions below yOut
        // as in or moving, so yOut lies above yIn.
        if (TextPanel.anchoredPosition.y >= this.yOut)
        {
            this.textField.text = text;
            this.visible = true;
            this.animationTime = 0f;
        }
        else
        {
            this.visible = false;
            this.pendingText = text;
        }
    }

    public void HideText()
    {
        this.visible = false;
        // Dropping the queued text stops the panel from sliding back in after it leaves, and it
        // then deactivates itself.
        this.pendingText = null;
    }

    private void Awake()
    {
        // Starts the panel hidden and stores the background colour set in the scene as the full
        // colour before clearing it.
        TextPanel.anchoredPosition = new Vector2(TextPanel.anchoredPosition.x, yOut);
        bg_fullcolor = Bg.color;
        Bg.color = Color.clear;

        textField.text = string.Empty;
    }

    // Use this for initialization
    void Start()
    {

    }

    // Update is called once per frame
    void Update()
    {
        if(!this.visible)
        {
            if(TextPanel.anchoredPosition.y < this.yOut)
            {
                this.animationTime -= TimeManager.deltaTime;
                if (this.animationTime <= 0f)
                {
                    this.animationTime = 0f;
                    TextPanel.anchoredPosition = new Vector2(TextPanel.anchoredPosition.x, this.yOut);
                    Bg.color = Color.clear;

                    // A queued text is applied only once the panel is fully out, so the swap is
                    // never seen.
                    if (!string.IsNullOrEmpty(this.pendingText))
                    {
                        this.textField.text = this.pendingText;
                        this.pendingText = null;
                        this.visible = true;
                    }
                    else
                    {
                        this.gameObject.SetActive(false);
                    }
                }
                else
                {
                    // Uses the same easing as sliding in with a decreasing time, so the panel
                    // retraces the in-curve. With yOut 100, yIn -50 and duration 1, the change is
                    // -150: time 1 gives -50 and time 0 gives 100.
                    TextPanel.anchoredPosition = new Vector2(TextPanel.anchoredPosition.x, DALTETEC.Math.DALTETECEasing.EaseOutSine(this.animationTime, this.yOut, this.yIn - this.yOut, this.animationDuration));
                    Bg.color = Color.Lerp(Color.clear, this.bg_fullcolor, this.animationTime / this.animationDuration);
                }
            }
        }

        if(this.visible)
        {
            if (TextPanel.anchoredPosition.y > this.yIn)
            {
                this.animationTime += TimeManager.deltaTime;
                // Clamping the time at the duration keeps the later slide-out starting from the
                // fully-shown end of the curve.
                if (this.animationTime >= this.animationDuration)
                {
                    this.animationTime = this.animationDuration;
                    TextPanel.anchoredPosition = new Vector2(TextPanel.anchoredPosition.x, this.yIn);
                    Bg.color = this.bg_fullcolor;
                }
                else
                {
                    TextPanel.anchoredPosition = new Vector2(TextPanel.anchoredPosition.x, DALTETEC.Math.DALTETECEasing.EaseOutSine(this.animationTime, this.yOut, this.yIn - this.yOut, this.animationDuration));
                    Bg.color = Color.Lerp(Color.clear, this.bg_fullcolor, this.animationTime / this.animationDuration);
                }
            }
        }
    }
}
