/*
 * A panel that slides between an off-screen spot (its start position plus outPositionOffset) and
 * its start position to show a line of text. enterAnimTime runs from 0 (out) to 1 (in); Show, Hide
 * and Reset only set flags or positions, and Update does the animating. Changing the text while
 * shown slides the panel out, swaps the text, then slides it back in. State is set up on the first
 * Show, Hide or Reset, and Update does nothing before that.
 */
using UnityEngine;
using UnityEngine.UI;

public class SimpleNotificationArea : MonoBehaviour
{
  public Vector2 outPositionOffset;
  public float EnterExitAnimationDuration;
  
  private RectTransform rectTransform;
  private Vector2 basePosition;
  private Text textField;

  private float enterAnimTime;
  private bool visible;
  private string pendingText;

  void Initialize()
  {
    this.rectTransform = this.transform as RectTransform;
    this.basePosition = this.rectTransform.anchoredPosition;
    this.textField = this.GetComponentInChildren<Text>();
    this.rectTransform.anchoredPosition = this.basePosition + this.outPositionOffset;
    this.enterAnimTime = 0f;
    this.pendingText = null;
    this.visible = false;
  }
  
  void Update()
  {
    if (this.rectTransform == null)
      return;
    
    // Slides out while a text change is pending or while hiding. Once fully out, a hide
    // deactivates the object and a pending text is applied, after which the following frames slide
    // the panel back in.
    if (this.pendingText != null || !this.visible)
    {
      if (this.enterAnimTime > 0f && EnterExitAnimationDuration > 0f)
      {
        // Each frame moves deltaTime/duration of the way; a 0.5 s duration at 60 fps takes about
        // 30 frames.
        this.enterAnimTime -= (Time.deltaTime / this.EnterExitAnimationDuration);
        if (this.enterAnimTime < 0f)
        {
          this.enterAnimTime = 0f;
        }
        this.rectTransform.anchoredPosition = Vector2.Lerp
        (
          this.basePosition + this.outPositionOffset, 
          this.basePosition,
          enterAnimTime
        );
      }
      else
      {
        if (!this.visible)
        {
          this.gameObject.SetActive(false);
        }
        else if (this.pendingText != null)
        {
          this.textField.text = this.pendingText;
          this.pendingText = null;
        }
      }
    }
    else
    {
      if (this.enterAnimTime < 1f)
      {
        if (EnterExitAnimationDuration > 0f)
        {
          this.enterAnimTime += (Time.deltaTime / this.EnterExitAnimationDuration);
          if (this.enterAnimTime > 1f)
          {
            this.enterAnimTime = 1f;
          }
        }
        else
        {
          // A non-positive duration shows the panel at once.
          this.enterAnimTime = 1f;
        }
        this.rectTransform.anchoredPosition = Vector2.Lerp
        (
          this.basePosition + this.outPositionOffset, 
          this.basePosition,
          enterAnimTime
        );
      }
    }
  }

  public void Show(string text)
  {
    if (this.rectTransform == null)
    {
      Initialize();
    }

    // Text equal to what is already shown queues nothing, so the panel does not slide out and
    // back.
    if (this.textField.text == null || !this.textField.text.Equals(text))
    {
      this.pendingText = text;
    }
    this.visible = true;
    this.gameObject.SetActive(true);
  }

  /// <summary>
  /// Hiding keeps the object active; Update slides it out and then deactivates it.
  /// </summary>
  public void Hide()
  {
    if (this.rectTransform == null)
    {
      Initialize();
    }
    this.visible = false;
    this.pendingText = null;
  }

  /// <summary>
  /// Jumps straight to the hidden position without animation. Unity also calls a method named Reset
  /// in the editor when the component is added or reset.
  /// </summary>
  public void Reset()
  {
    if (this.rectTransform == null)
    {
      Initialize();
    }
    else
    {
      rectTransform.anchoredPosition = this.basePosition + this.outPositionOffset;
      this.enterAnimTime = 0f;
      this.pendingText = null;
      this.visible = false;
    }
    this.gameObject.SetActive(false);
  }
}
