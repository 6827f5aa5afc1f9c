/*
 * At Awake, instantiates the skill item prefab twice. Each clone is parented to its placeholder
 * with zero anchored position and unit scale, and its UISkillItem component is kept in skillItem1
 * or skillItem2 for other code to set up.
 */
using UnityEngine;

public class UISkillItemsContainer : MonoBehaviour 
{
    public GameObject skillItemPrefab;
    public GameObject skillItem1Placeholder;
    public GameObject skillItem2Placeholder;

    [System.NonSerialized]
    public UISkillItem skillItem1;
    [System.NonSerialized]
    public UISkillItem skillItem2;

    void Awake()
    {
        GameObject clone;
        clone = Instantiate(skillItemPrefab, this.skillItem1Placeholder.transform.localPosition, Quaternion.identity) as GameObject;
        clone.name = "SkillItem";
        // SetParent with worldPositionStays false keeps local values, and anchoredPosition then
        // centres the clone on the placeholder.
        clone.transform.SetParent(this.skillItem1Placeholder.transform, false);
        RectTransform rect = clone.GetComponent<RectTransform>();
        rect.anchoredPosition = Vector2.zero;
        rect.localScale = Vector3.one;
        this.skillItem1 = clone.GetComponent<UISkillItem>();

        clone = Instantiate(skillItemPrefab, this.skillItem2Placeholder.transform.localPosition, Quaternion.identity) as GameObject;
        clone.name = "SkillItem";
        clone.transform.SetParent(this.skillItem2Placeholder.transform, false);
        rect = clone.GetComponent<RectTransform>();
        rect.anchoredPosition = Vector2.zero;
        rect.localScale = Vector3.one;
        this.skillItem2 = clone.GetComponent<UISkillItem>();
    }
}
