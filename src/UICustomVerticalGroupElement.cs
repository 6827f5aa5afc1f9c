/*
 * Holds the height range that UICustomVerticalGroup clamps this element into. It caches its
 * RectTransform in Awake, so Rt is null before Awake.
 */
using UnityEngine;

[RequireComponent(typeof(RectTransform))]
public class UICustomVerticalGroupElement : MonoBehaviour {

    [SerializeField]
    private float maxHeight;
    [SerializeField]
    private float minHeight;

    private RectTransform rt;

    public float MaxHeight
    {
        get
        {
            return maxHeight;
        }
    }

    public float MinHeight
    {
        get
        {
            return minHeight;
        }
    }

    public RectTransform Rt
    {
        get
        {
            return rt;
        }
    }

    void Awake()
    {
        rt = GetComponent<RectTransform>();
    }
}
