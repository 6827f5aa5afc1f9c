// The shop's, bags', customization's, skills' and spin & win's parts of the main scene.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void ShopParts(Transform uiManager, UIRoot uiRoot, GameObject managers)
        {
            var currencyBar = Prefab<UICurrencyBar>("CurrencyBar");
            var hub = uiRoot.HubPage;
            hub.currencyBarPrefab = currencyBar;
            foreach (Text badge in new[] { hub.badgeStatsText, hub.badgeBallsText, hub.badgeKitsText })
                badge.transform.SetParent(Inactive(badge.name + "Badge", hub.transform).transform, false);
            var shop = uiManager.Find("ShopScrollerPage").GetComponent<UIShopScrollerPage>();
            shop.currencyBarPrefab = currencyBar;
            // The configuration's sections (shopSections) by their prefab's name, their items by theirs.
            shop.ShopSectionsPrefabs.Add(Prefab<UIShopDefaultSection>("ShopSection").GetComponent<UIShopDefaultSection>());
            foreach (var item in new[] { Prefab<UIShopBagItem>("ShopBagItem"), Prefab<UIShopCurrencyItem>("ShopCurrencyItem") })
                shop.ShopItemsPrefabs.Add(item.GetComponent<UIShopPurchaseItem>());
            var bagIcon = (Image)typeof(UIShopBagItem).GetField("productCurrencyIcon", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(shop.ShopItemsPrefabs[0]);
            bagIcon.transform.SetParent(Inactive("Price", bagIcon.transform.parent).transform, false);
            // The career map's manager, whose rendering the shop pauses (the career's parts may hold it instead).
            if (managers.GetComponentInChildren<Career3DManager>(true) == null)
                Wire(Inactive("Career3DManager", managers.transform).AddComponent<Career3DManager>(), 1);

            var background = managers.GetComponentInChildren<UIBackgroundController>(true);
            Inactive("light", Inactive("HubElements", background.hubElementsGO.transform).transform).AddComponent<Image>();
            hub.gameObject.AddComponent<AnimatorTransition>().Set(hub.anim, "HubPageStart", "entering", "HubPageEnter");
            foreach (Transform stat in new[] { hub.statsIndicator.accuracy, hub.statsIndicator.power, hub.statsIndicator.curve, hub.statsIndicator.goalkeep })
            {
                Inactive("name", stat).AddComponent<Text>();
                var ticks = Inactive("stat_tick_active", stat).transform;
                for (int i = 0; i < 10; i++) Inactive("tick", ticks).AddComponent<Image>();
            }

            // UI3DManager's "Hub" scene: the striker walks in when it shows, and out ("end_hub_striker") before a panel of the hub.
            var ui3d = managers.GetComponent<UI3DManager>();
            var striker = Inactive("HubStriker", ui3d.transform);
            var hubScene = new UI3DManagerBase.UI3DSceneDescriptor
            {
                SceneName = "Hub",
                CameraPosition = Inactive("HubCamera", ui3d.transform).transform,
                CameraSceneData = new UI3DManagerBase.UI3DSceneDescriptor.CameraData(),
                CharactersData = new List<UI3DManagerBase.UI3DSceneDescriptor.CharacterUI3DSceneData>(),
                ItemsData = new List<UI3DManagerBase.UI3DSceneDescriptor.ItemUI3DSceneData>(),
                ObjectsDeactivation = new List<UI3DManagerBase.UI3DSceneDescriptor.ObjectDeactivation>(),
            };
            hubScene.CharactersData.Add(new UI3DManagerBase.UI3DSceneDescriptor.CharacterUI3DSceneData
            {
                characterObject = striker,
                desiredPosition = Inactive("HubStrikerPosition", ui3d.transform).transform,
                allAnimations = new List<UI3DManagerBase.UI3DSceneDescriptor.UI3DTweenAnimation>
                {
                    new UI3DManagerBase.UI3DSceneDescriptor.UI3DTweenAnimation { animationId = "start_hub_striker", duration = 0.3f, autoStartAtShow = true },
                    new UI3DManagerBase.UI3DSceneDescriptor.UI3DTweenAnimation { animationId = "end_hub_striker", duration = 0.3f, autoStartAtHide = true },
                },
            });
            ui3d.allScenes.Add(hubScene);
        }
        }

    // The transition of a page's animator controller that the code waits on: from a state, while a bool parameter holds, to the next.
    public class AnimatorTransition : MonoBehaviour
    {
        Animator anim;
        string from, parameter, to;

        public void Set(Animator anim, string from, string parameter, string to)
        {
            this.anim = anim;
            this.from = from;
            this.parameter = parameter;
            this.to = to;
        }

        void Update()
        {
            if (anim.GetCurrentAnimatorStateInfo(0).IsName(from) && anim.GetBool(parameter)) anim.Play(to, 0, 0f);
        }
    }
}
