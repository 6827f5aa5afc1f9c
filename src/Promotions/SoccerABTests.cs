using System.Collections.Generic;
using UnityEngine;
using soccer;

public class SoccerABTests : MonoBehaviour
{
    public static SoccerABTests Instance = null;

    private const string PromoBagsTestId = "promoBags";
    private const string GoldSpinPriceTestId = "showGoldSpinPrice";
    private const string IncrementalPricesTestPrefix = "incrementalPrices_";

    public string ControlGroupName { get { return "control"; } }

    private Dictionary<string, string> groupsByTest = new Dictionary<string, string>();

    void Awake()
    {
        Instance = this;
    }

    public void TreatABTestData(List<abtest_registration> abtests)
    {
        groupsByTest.Clear();
        if (abtests != null)
        {
            for (int i = 0; i < abtests.Count; i++)
            {
                if (!string.IsNullOrEmpty(abtests[i].test_id))
                {
                    groupsByTest[abtests[i].test_id] = abtests[i].test_group;
                }
            }
        }

    }

    public Dictionary<string, string> GetCurrentAbTests()
    {
        return new Dictionary<string, string>(groupsByTest);
    }

    public bool IsAbTestActive(string testId)
    {
        return !string.IsNullOrEmpty(testId) && groupsByTest.ContainsKey(testId);
    }

    public string GetGroupForAbTest(string testId)
    {
        string group;
        if (testId != null && groupsByTest.TryGetValue(testId, out group))
        {
            return group;
        }
        return ControlGroupName;
    }

    private bool IsInTestGroup(string testId)
    {
        return IsAbTestActive(testId) && GetGroupForAbTest(testId) != ControlGroupName;
    }

    public bool ShowGoldSpinPrice
    {
        get { return !IsAbTestActive(GoldSpinPriceTestId) || IsInTestGroup(GoldSpinPriceTestId); }
    }

    public bool ArePromoBagsAvailable(int bagId)
    {
        return !IsAbTestActive(PromoBagsTestId) || IsInTestGroup(PromoBagsTestId);
    }

    public bool IsBagABTested(string productId)
    {
        return IsInTestGroup(productId);
    }

    public bool UseBagIncrementalPrices(int productId)
    {
        return IsAbTestActive(IncrementalPricesTestPrefix + productId);
    }

    public string GetGroupBagIncrementalPrices(int productId)
    {
        return GetGroupForAbTest(IncrementalPricesTestPrefix + productId);
    }
}
