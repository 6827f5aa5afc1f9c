/*
 * Automates repeated bag opening. A toggle starts or stops a coroutine that waits for the open-bag
 * menu, opens the bag, clicks each token, buys another bag of the shop's selected category, and
 * then restarts itself. Signal_onOpenClick does a single open and purchase instead. The isstarted
 * flag tracks whether the loop was last started or stopped by the toggle.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class AutomaticBagOpener : MonoBehaviour {

    public GameObject autoOpenBtn;
    public GameObject opneCheatBtn;
    bool isstarted;

	void Start () {
        autoOpenBtn.SetActive(false);
        opneCheatBtn.SetActive(false);

	}
	
	void Update () {
	
	}

    /// <summary>
    /// Ends the bag loop whenever this component or its object is disabled.
    /// </summary>
    void OnDisable()
    {
        StopAllCoroutines();
    }

    /// <summary>
    /// Toggles the loop. opneCheatBtn is shown only when the loop is being stopped, and the flag
    /// flips after either branch.
    /// </summary>
    public void Signal_onAutoOpenClick()
    {
        if (isstarted)
        {
            opneCheatBtn.SetActive(true);
            StopAllCoroutines();
        }
        else
        {
            opneCheatBtn.SetActive(false);

            StartCoroutine(automaticOpenBag());
        }
        isstarted = !isstarted;
    }

    public void Signal_onOpenClick()
    {


        UIOpenBagPage openBagPage = UIRoot.Instance.OpenBagMenu.GetComponent<UIOpenBagPage>();
        openBagPage.isCheat = true;
        openBagPage.ClearEquipTokens();
        openBagPage.SetupOpenBagPage(true);

        openBagPage.OpenBag();
        GameManager.Instance.BoughtAPromoBag = true;

        GameManager.Instance.BuyBag(UIShopPopup.SelectedBagCategory);
       
    }

    /// <summary>
    /// One cycle lasts roughly 10 seconds plus one second per token once the menu is active, so 5
    /// tokens take about 15 seconds.
    /// </summary>
    IEnumerator automaticOpenBag()
    {
        // Skips one frame, then polls each frame until the open-bag menu is active in the
        // hierarchy.
        yield return null;
        while (!UIRoot.Instance.OpenBagMenu.gameObject.activeInHierarchy)
        {
            yield return null;
        }
        UIOpenBagPage bagpage = UIRoot.Instance.OpenBagMenu.GetComponent<UIOpenBagPage>();
        bagpage.OpenBag();

        yield return new WaitForSeconds(4f);
        
        List<GameObject> tokenlist = bagpage.getTokenList();

        foreach (GameObject token in tokenlist)
        {
            
            EquipToken eToken = token.GetComponent<EquipToken>();
            eToken.ForceOpenTest = true;
            eToken.OnTokenClick();
            yield return new WaitForSeconds(1f);
         
        }
        yield return new WaitForSeconds(2f);

        GameManager.Instance.BuyBag(UIShopPopup.SelectedBagCategory);
        GameManager.Instance.BoughtAPromoBag = true;
        yield return new WaitForSeconds(4f);
        // Stops this run before starting a fresh one, so loops don't pile up on each other.
        StopAllCoroutines();

        StartCoroutine(automaticOpenBag());
    }

}
