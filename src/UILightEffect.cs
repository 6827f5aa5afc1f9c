using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using DALTETEC.Math;

/// <summary>
/// Animates a white light effect for icons (Like skills, trophies, etc)
/// </summary>
public class UILightEffect : MonoBehaviour {
    #region Components
    [SerializeField]
    private Mask                                                                                iconMask = null;            //Enabled only while the light is animating
    [SerializeField]
    private RectTransform                                                                       lightEffectContainer = null;//Object that the effect will move
    [SerializeField]
    private CanvasGroup                                                                         lightCanvasGroup = null;    //Canvasgroup to read alpha
    [SerializeField]
    private float                                                                               endPositionOffset = 0;      //Offset related to the light container width that defines where the light container should stop
    [SerializeField]
    private float                                                                               startPositionOffset = 0;    //Offset related to the light container width  that defines where the light container should start
    [SerializeField]
    private float                                                                               lightAnimationDuration = 0.3f;//The seconds that the animation has to take
    #endregion
    #region Data
    private Vector2                                                                             lightContainerStartPosition;//Start anchored position for the icon
    private bool                                                                                animatingLight = false;     //If it's animating the light
    private Image[]                                                                             lightImages;                //Every child image
    #endregion

    [SerializeField][Tooltip("If false, the OneShot animation will not repeat")]
    private bool                                        autoRepeating = true;       //Determines it the light animation should automatically repeat
    [SerializeField][Tooltip("The time in seconds before the animation repeats")]
    private float                                       waitTimeBetweenAnimation = 2.5f;
    /// <summary>
    /// Awake the instance
    /// </summary>
    void Awake() {
        // The start position is captured once, so later sweeps never compound the offset. Every
        // sweep resets to this point.
        lightContainerStartPosition = lightEffectContainer.anchoredPosition;
        lightContainerStartPosition.x += startPositionOffset;//Always start offscreen
        animatingLight = false;//Determines it a one shot animation is still active
        lightImages = lightEffectContainer.GetComponentsInChildren<Image>(true);
    }

    /// <summary>
    /// Sets the state of the whole light effect object in canvas
    /// </summary>
    public void SetLightActive(bool val) {
        if (lightEffectContainer) {
            lightEffectContainer.gameObject.SetActive(val);
        }
    }

    /// <summary>
    /// Activates a light animation that runs once
    /// </summary>
    public void PlayOneShotLightAnimation() {
        if (!animatingLight) {
            StartCoroutine(OneShotLightAnimation());
        }
    }

    /// <summary>
    /// Tints every light image with the specified color
    /// </summary>
    /// <param name="c"></param>
    public void ChangeLightColor(Color c) {
        for (int i = 0; i < lightImages.Length; i++) {
            lightImages[i].color = c;
        }
    }

    /// <summary>
    /// Sets animation looping
    /// </summary>
    public void SetAutoRepeating(bool val) {
        autoRepeating = val;
    }

    /// <summary>
    /// Start the animation if it's not already running
    /// </summary>
    public void StartAutoAnimation() {
        if (!animatingLight) {
            animatingLight = true;
            StartCoroutine(ContinuousLightAnimation());
        }
    }

    /// <summary>
    /// Lights animation
    /// </summary>
    private IEnumerator ContinuousLightAnimation() {
        // Nothing inside the loop clears this flag; only OnDisable and OnDestroy do. So one-shot
        // and start requests are ignored while the loop runs.
        animatingLight = true;
        while (true) {//Animation Loop
            iconMask.enabled = true;
            float time = 0f;
            lightEffectContainer.anchoredPosition = lightContainerStartPosition;//Reset to 0 position
            lightCanvasGroup.alpha = 0.8f;
            // The last sampled frame can fall short of the duration, so the end position is
            // written again after the loop. With a duration of 0, one frame at time 0 is drawn.
            while (time <= lightAnimationDuration) {//Light animation tween
                // endPositionOffset acts as the distance travelled, not as an absolute position.
                // The sweep ends at start x + endPositionOffset.
                float newX = DALTETECEasing.EaseOutCubic(time, lightContainerStartPosition.x, endPositionOffset, lightAnimationDuration);//Calculate next tween value
                lightEffectContainer.anchoredPosition = new Vector2(newX, lightEffectContainer.anchoredPosition.y);//Apply next tween value
                time += Time.deltaTime;
                yield return null;
            }
            lightCanvasGroup.alpha = 0f;
            lightEffectContainer.anchoredPosition = new Vector2(lightContainerStartPosition.x + endPositionOffset,
                                                               lightEffectContainer.anchoredPosition.y);//Assure the last tween value
            
            // The mask is on only while the light moves. Between sweeps the icon draws unmasked
            // with the light hidden at alpha 0.
            iconMask.enabled = false;
            // With the default 2.5 s wait and 0.3 s duration, a sweep starts about every 2.8 s.
            yield return new WaitForSeconds(waitTimeBetweenAnimation); //wait time between animation
        }
    }

    /// <summary>
    /// Lights animation First Child to right(One Shot)
    /// </summary>
    private IEnumerator OneShotLightAnimation() {
        iconMask.enabled = true;
        animatingLight = true;
        float time = 0f;
        lightEffectContainer.anchoredPosition = lightContainerStartPosition;//Reset to 0 position
        lightCanvasGroup.alpha = 0.8f;
        while (time <= lightAnimationDuration) {//Light animation tween
            float newX = DALTETECEasing.EaseOutCubic(time, lightContainerStartPosition.x, endPositionOffset, lightAnimationDuration);//Calculate next tween value
            lightEffectContainer.anchoredPosition = new Vector2(newX, lightEffectContainer.anchoredPosition.y);//Apply next tween value
            time += Time.deltaTime;
            yield return null;
        }
        lightCanvasGroup.alpha = 0f;
        lightEffectContainer.anchoredPosition = new Vector2(lightContainerStartPosition.x + endPositionOffset,
                                                           lightEffectContainer.anchoredPosition.y);//Assure the last tween value
        // The flag is cleared before the method ends, so a new one-shot can start from this same
        // frame on.
        animatingLight = false;
        iconMask.enabled = false;
    }

    public void OnDestroy() {
        StopAllCoroutines();
        SetLightActive(false);
        animatingLight = false;
    }

    /// <summary>
    /// Called when the game object is disabled
    /// </summary>
    void OnDisable() {//Reset animation
        // Clearing the flag lets OnEnable restart the loop when the object comes back.
        StopAllCoroutines();
        animatingLight = false;
    }

    void OnEnable() {
        // SetAutoRepeating(false) does not stop a running loop. It only stops the loop restarting
        // on the next enable.
        if (autoRepeating && !animatingLight) {
            animatingLight = true;
            StartCoroutine(ContinuousLightAnimation());
        }
    }
}
