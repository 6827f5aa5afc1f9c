/*
 * Finds, when the component wakes, the UIBallItem on the child named "BallItem" under each of
 * three placeholder objects. It keeps them in three fields so other code can read them without
 * searching the hierarchy.
 */
using System;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Hold the 3 ball items for easier retrieval
/// </summary>
public class UIBallItemsContainer : MonoBehaviour
{
    public GameObject ballItemPrefab;

    public GameObject ballItem1Placeholder;
    public GameObject ballItem2Placeholder;
    public GameObject ballItem3Placeholder;

    [NonSerialized]
    public UIBallItem ballItem1;

    [NonSerialized]
    public UIBallItem ballItem2;

    [NonSerialized]
    public UIBallItem ballItem3;

    private void Awake()
    {
        // Each placeholder must have that child; if it does not, Find returns null and the
        // GetComponent call throws.
        ballItem1 = ballItem1Placeholder.transform.Find("BallItem").GetComponent<UIBallItem>();
        ballItem2 = ballItem2Placeholder.transform.Find("BallItem").GetComponent<UIBallItem>();
        ballItem3 = ballItem3Placeholder.transform.Find("BallItem").GetComponent<UIBallItem>();
    }
}
