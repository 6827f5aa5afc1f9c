/*
 * Animates a TextMesh or UI Text toward target strings one letter at a time: each position shows
 * random capital letters until its per-letter time runs out, then settles on the target character.
 * Targets queue in a pool and play in order within one coroutine, raising Start, Next and End
 * events; with force, the queue and any running animation are discarded first. Callbacks passed
 * while running are chained and fire after the first one when the queue ends.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using System.Text;

public class TextInterpolation : MonoBehaviour
{
    public enum AnimState
    {
        Start,
        Next,
        End
    }

    public delegate void OnTextAnimation(AnimState state);

    public event OnTextAnimation AnimEvent;

    public TextMesh textMesh;
    public Text textUi;

    private string chars = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";

    private List<string> textPool;
    private List<float> durationsPool;
    private bool animating;
    private System.Action queuedCallback;

    private int alignment;

    void Start()
    {
        if (textMesh == null)
            textMesh = GetComponent<TextMesh>();

        if (textUi == null)
            textUi = GetComponent<Text>();
    }

    public void AnimateTo(string endText, float letterInterpTime = 0.3f, bool force = true)
    {
        AnimateTo(endText, letterInterpTime, force, null);
    }

    public void AnimateTo(string endText, float letterInterpTime = 0.3f, bool force = true, System.Action callback = null)
    {
        if (textPool == null)
        {
            textPool = new List<string>();
            durationsPool = new List<float>();
        }

        if (force)
        {
            textPool.Clear();
            durationsPool.Clear();
            StopAllCoroutines();
            animating = false;
            queuedCallback = null;
        }

        textPool.Add(endText);
        durationsPool.Add(letterInterpTime);
        // TextAnchor values run left, center, right within each row, so modulo 3 gives 0 for left,
        // 1 for center and 2 for right.
        alignment = textMesh != null ? (int)textMesh.anchor % 3 : (int)textUi.alignment % 3;

        if (!animating)
            StartCoroutine(AnimateText(callback));
        else
            queuedCallback += callback;
    }

    /// <summary>
    /// Animation and callback once you reach you destination
    /// </summary>
    private IEnumerator AnimateText(System.Action callback)
    {
        if (AnimEvent != null)
            AnimEvent(AnimState.Start);

        animating = true;
        for (int iPool = 0; iPool < textPool.Count; iPool++)
        {
            // Each target starts from the text currently shown, so queued targets chain on from
            // the previous result.
            string startText = textUi != null ? textUi.text : textMesh.text;
            string endText = textPool[iPool];
            float time = durationsPool[iPool];

            //interpolation
            StringBuilder builder = new StringBuilder(startText);
            int diff = endText.Length - startText.Length;

            if (endText.Length > startText.Length)
            {
                for (int i = 0; i < diff; i++)
                {
                    //center alignment: add space on each side, left: add space to the right, right: add space to the left
                    if (alignment == 0 || alignment == 2)
                        builder.Insert(alignment == 2 ? 0 : builder.Length, " ");
                    else
                        builder.Insert(i % 2 == 0 ? 0 : builder.Length, " ");
                }
            }

            int index = 0;
            while (time > 0)
            {
                // Uses the game's TimeManager delta, so each letter takes the given seconds in
                // that time.
                time -= TimeManager.deltaTime;

                //choose a letter from the end, or a random one
                char current = time < 0 ? (endText.Length > index ? endText[index] : ' ') : chars[Random.Range(0, chars.Length)];

                //if within the string, replace character at index
                if (index < builder.Length)
                {
                    builder[index] = current;
                }
                else //add character at the end
                {
                    builder.Append(current);
                }

                //letter is final, go to the next
                if (time < 0 && index + 1 < builder.Length)
                {
                    index++;
                    time = durationsPool[iPool];
                }

                if (textUi != null)
                {
                    textUi.text = builder.ToString(0, builder.Length);
                }
                else
                {
                    textMesh.text = builder.ToString(0, builder.Length);
                }

                yield return null;
            }

            if (AnimEvent != null)
                AnimEvent(iPool + 1 < textPool.Count ? AnimState.Next : AnimState.End);
        }

        System.Action queued = queuedCallback;
        queuedCallback = null;

        if (callback != null)
            callback();

        if (queued != null)
            queued();

        textPool.Clear();
        durationsPool.Clear();
        animating = false;
    }
}
