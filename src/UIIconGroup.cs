/*
 * Shows one chosen set of icon Images and hides every other Image under this object. The first
 * activeIcons entries of the set get the active sprite and color, and the rest get the inactive
 * ones.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class UIIconGroup : MonoBehaviour {

    [Serializable]
    public class IconSet
    {
        [SerializeField]
        public List<Image> icons;
    }

    [SerializeField]
    public List<IconSet> iconSets;

    public Sprite activeIcon;
    public Color activeColor;

    public Sprite inactiveIcon;
    public Color inactiveColor;

    private bool initialized = false;
    private Image[] allIcons;

    public void Initialize()
    {
        // inactive children are included, so icons that are hidden now are still found later.
        allIcons = this.GetComponentsInChildren<Image>(true);
        initialized = true;
    }

    public void Setup(int iconSetId, int activeIcons)
    {
        if (!initialized) Initialize();

        if (iconSetId < 0) iconSetId = 0;
        // The set id is clamped. With 3 sets, an id of 5 becomes 2.
        if (iconSetId >= iconSets.Count) iconSetId = iconSets.Count - 1;

        IconSet iconSet = iconSets[iconSetId];

        for (int i = 0; i < allIcons.Length; i++) allIcons[i].gameObject.SetActive(false);

        for (int i = 0; i < iconSet.icons.Count; i++)
        {
            // An activeIcons value of zero or less leaves every icon inactive. A value at or above
            // the set's count makes them all active.
            if (i < activeIcons)
            {
                iconSet.icons[i].sprite = activeIcon;
                iconSet.icons[i].color = activeColor;
            }
            else
            {
                iconSet.icons[i].sprite = inactiveIcon;
                iconSet.icons[i].color = inactiveColor;
            }
            iconSet.icons[i].gameObject.SetActive(true);
        }
    }

    public void StartAnimation(int iconSetId, int index)
    {
        // The animation plays only on icons that Setup has made visible.
        if(iconSets[iconSetId].icons[index].gameObject.activeSelf)
        {
            iconSets[iconSetId].icons[index].GetComponent < Animation>().Play();
        }
    }
}
