/*
 * Fits the active child elements into the group's fixed height. It first shrinks every element by
 * the same amount, in steps, until the heights and the minimum gaps fit. Then it widens the gaps
 * while they still fit and stacks the elements from the top.
 */
using UnityEngine;
using System.Collections.Generic;

public class UICustomVerticalGroup : MonoBehaviour {

    [SerializeField]
    private List<UICustomVerticalGroupElement> elements;
    [SerializeField]
    private RectTransform groupRectTransform;
    [SerializeField]
    private float minSpacing = 10.0f;
    [SerializeField]
    private float decreasingStep = 10.0f;
    [SerializeField]
    private float spacingIncreaseStep = 5.0f;

    private float groupHeight;

    public bool useFinalSpacing = false;

    void Start()
    {
        groupHeight = groupRectTransform.rect.height;
    }

    public void RefreshLayout()
    {
        groupHeight = groupRectTransform.rect.height;

        float resultElementsHeight = 0.0f;
        int activeElements = 0;
        float decresingHeight = -decreasingStep;

        // The shrink is clamped to each element's range. The loop also stops once the shrink
        // passes the group height, even when nothing fits.
        do
        {
            decresingHeight += decreasingStep;
            resultElementsHeight = 0.0f;
            activeElements = 0;

            foreach (UICustomVerticalGroupElement elem in elements)
            {
                if (elem.gameObject.activeInHierarchy)
                {
                    resultElementsHeight += Mathf.Clamp(elem.MaxHeight - decresingHeight, elem.MinHeight, elem.MaxHeight);
                    ++activeElements;
                }
            }

            if (decresingHeight > groupHeight)
            {
                break;
            }
        } while (!Validate(resultElementsHeight, activeElements + 1, minSpacing));
           
        float increasedSpacing = minSpacing - spacingIncreaseStep;

        // Example: groupHeight 300, two elements of height 120 and useFinalSpacing on. Spacing 15
        // gives 285, which fits, and 20 gives 300, which fails, so the spacing settles at 15. If
        // the first loop ended without a fit, the first test here fails and the spacing ends one
        // step below minSpacing.
        do
        {
            increasedSpacing += spacingIncreaseStep;
        } while (Validate(resultElementsHeight, activeElements + 1, increasedSpacing));

        increasedSpacing -= spacingIncreaseStep;

        // The first element starts one gap below the top. Each next element is placed below the
        // previous one's height plus a gap.
        resultElementsHeight = -increasedSpacing;
        ///////////////////Apply spacing

        foreach (UICustomVerticalGroupElement elem in elements)
        {
            if (elem.gameObject.activeInHierarchy)
            {
                float newElemHeight = Mathf.Clamp(elem.MaxHeight - decresingHeight, elem.MinHeight, elem.MaxHeight);

                elem.Rt.sizeDelta = new Vector2(elem.Rt.sizeDelta.x, newElemHeight);
                elem.Rt.anchoredPosition = new Vector2(elem.Rt.localPosition.x, resultElementsHeight);

                resultElementsHeight -= newElemHeight + increasedSpacing;
            }
        }
    }

    private bool Validate(float calculatedHeight, int elementsCount, float spacing)
    {
        if (useFinalSpacing)
        {
            return calculatedHeight + (spacing * elementsCount) < groupHeight;
        }
        else
        {
            // Here the spacing total is reduced by one unit, not by one gap.
            return calculatedHeight + (spacing * elementsCount - 1) < groupHeight;
        }
    }
}
