using System.Collections.Generic;
using UnityEngine;

public class PromoManager : MonoBehaviour
{
    public static PromoManager Instance = null;

    public class PromoBtnData
    {
    }

    public GameObject[] promoPanelPrefabs;

    private Dictionary<string, UIPromoPanelInterface> panelsByName = new Dictionary<string, UIPromoPanelInterface>();

    void Awake()
    {
        Instance = this;
    }

    public string GetConfigData(string promoId, string key)
    {
        Dictionary<string, Dictionary<string, object>> promos = ConfigurationManager.Instance.promoDictionary;
        Dictionary<string, object> data = null;
        if (promoId == null || promos == null || !promos.TryGetValue(promoId, out data))
        {
            return string.Empty;
        }

        object value;
        return data.TryGetValue(key, out value) && value != null ? value.ToString() : string.Empty;
    }

    public UIPromoPanelInterface GetActivePromoPanel()
    {
        foreach (KeyValuePair<string, UIPromoPanelInterface> pair in panelsByName)
        {
            if (pair.Value.IsActive())
            {
                return pair.Value;
            }
        }
        return null;
    }

    public void ShowPromoPanel(string name)
    {
        if (string.IsNullOrEmpty(name))
        {
            return;
        }

        UIPromoPanelInterface panel;
        if (!panelsByName.TryGetValue(name, out panel))
        {
            GameObject prefab = FindPrefab(GetConfigData(name, "panel_prefab"));
            if (prefab == null)
            {
                Debug.Log("[PromoManager] no panel for promo " + name);
                return;
            }

            GameObject instance = (GameObject)Instantiate(prefab);
            instance.name = name;
            instance.transform.SetParent(UIRoot.Instance.transform, false);
            panel = instance.GetComponent<UIPromoPanelInterface>();
            panel.SetPromoId(name);
            panel.SetBundleId(GetConfigData(name, "bundle_id"));
            panel.Initialize();
            panelsByName.Add(name, panel);
        }

        panel.OnShow();
    }

    private GameObject FindPrefab(string prefabName)
    {
        if (promoPanelPrefabs == null || promoPanelPrefabs.Length == 0)
        {
            return null;
        }
        for (int i = 0; i < promoPanelPrefabs.Length; i++)
        {
            if (promoPanelPrefabs[i] != null && promoPanelPrefabs[i].name == prefabName)
            {
                return promoPanelPrefabs[i];
            }
        }
        return promoPanelPrefabs[0];
    }

    public void RemovePromoPanel(string name)
    {
        UIPromoPanelInterface panel;
        if (name != null && panelsByName.TryGetValue(name, out panel))
        {
            panelsByName.Remove(name);
            panel.OnUnloadPromo();
        }
    }

    public void RemoveAllPromoPanels()
    {
        List<UIPromoPanelInterface> panels = new List<UIPromoPanelInterface>(panelsByName.Values);
        panelsByName.Clear();
        for (int i = 0; i < panels.Count; i++)
        {
            panels[i].OnUnloadPromo();
        }
    }
}
