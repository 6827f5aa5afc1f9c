/*
 * Singleton that owns the shared FooterBar and attaches it to whichever page object asks for it.
 * Setup computes the connection and login flags that FooterBar reads through Instance, shows the
 * bar and sets its tab. It then places the bar right after the page object among its siblings,
 * binds its click events to the page's FooterHandlerInterface and localizes the labels. HideBar
 * hides it and returns this object to the parent it had at Awake.
 */
using soccer;
using UnityEngine;
using UnityEngine.UI;

public class FooterManager : MonoBehaviour
{
    public static FooterManager Instance;

    public GameObject FooterBarPrefab;
    public FooterBar Footer;
    public Transform initialParent;
    [HideInInspector]
    public bool isConnected;
    public bool isLogged;

    void Awake()
    {
        Instance = this;
        // Kept so HideBar can move this object back after SetParent has moved it elsewhere.
        initialParent = transform.parent;
    }

    void Update()
    {

    }

    public void Setup(GameObject footerHandlerObj, FooterBar.FooterStatus status)
    {
        // Connected means the server connection is up and the login is not in offline mode; both
        // flags must be set before updateStatus, which reads them.
        isConnected = ServerConnection.Instance.IsConnected() && !PlayerData.Instance.loginData.offlineMode;
        isLogged = (PlayerData.Instance.loginData.realm == create_session.realm_enum.REAL);
        Footer.gameObject.SetActive(true);
        Footer.updateStatus(status);
        // One index after the page object puts the bar later in the sibling order, so UI drawing
        // renders it over that page.
        Footer.transform.SetSiblingIndex(footerHandlerObj.transform.GetSiblingIndex() + 1);
        FooterHandlerInterface fhi = footerHandlerObj.GetComponent<FooterHandlerInterface>();
        if (Footer != null)
        {
            Footer.Reset();
            Footer.OnHomeClickEventHandler += new System.EventHandler(fhi.OnHomeClick);
            Footer.OnfriendClickEventHandler += new System.EventHandler(fhi.OnFriendClick);
            Footer.OnCustomizeClickEventHandler += new System.EventHandler(fhi.OnCustomizeClick);
            Footer.OnShopClickEventHandler += new System.EventHandler(fhi.OnShopClick);
        }
        SetupLanguage();
    }

    public void SetupLanguage()
    {
        // Each button is expected to have a child named "tfValue" holding a Text component.
        Footer.BtnFriend.transform.Find("tfValue").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_friends");
        Footer.BtnMain.transform.Find("tfValue").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_home");
        Footer.BtnCustomize.transform.Find("tfValue").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_customize");
        Footer.BtnShop.transform.Find("tfValue").GetComponent<Text>().text = LocalizationManager.Instance.GetLocaleString("menu_shop");
    }

    public void RequestUpdate()
    {
        if (Footer != null)
        {
            Footer.updateStatus();
        }
    }

    public void SetParent(Transform parent)
    {
        transform.SetParent(parent);
    }

    public void HideBar()
    {
        Footer.gameObject.SetActive(false);
        Footer.HomeGlow.SetActive(false);
        transform.SetParent(initialParent);
    }
}
