// The customization's parts of the main scene: the striker's and goalkeeper's customization slots, the served items' models,
// the customize page's item prefab and the balls panel's parts.
using UnityEngine;
using UnityEngine.UI;

namespace Host
{
    public static partial class Scenes
    {
        static partial void CustomizationParts(Transform uiManager, UIRoot uiRoot, GameObject managers)
        {
            // The characters dressed: the striker in slot 2 and the goalkeeper in slot 3, as the player's data holder reads them.
            var slots = managers.GetComponent<soccer.PlayerCustomizationDataManager>().AllCustomizationHandlerSlots;
            var opponentSlots = managers.GetComponent<soccer.OpponentCustomizationDataManager>().AllCustomizationHandlerSlots; // the opponent's too: the goalkeeping tutorial dresses its striker
            foreach (var (slot, character) in new[] { ((int)UICustomizePage.SlotEnum.striker, CharacterFilterFlag.Striker), ((int)UICustomizePage.SlotEnum.goalkeaper, CharacterFilterFlag.Goalkeeper) })
            {
                var handler = Add<CharacterCustomizationHandler>(Inactive(character + "Customization", managers.transform));
                handler.ThisCharacter = character;
                slots.Add(new CustomizationHandlerSlot { slotId = slot, customizationHandler = handler });
                var opponent = Add<CharacterCustomizationHandler>(Inactive("Opponent" + character + "Customization", managers.transform));
                opponent.ThisCharacter = character;
                opponentSlots.Add(new CustomizationHandlerSlot { slotId = slot, customizationHandler = opponent });
            }
            // The models of the served items (configuration's customizationList), by their tags: blank, as the art is missing.
            var characters = managers.GetComponent<CharacterCustomizationManager>();
            foreach (string tag in new[] { "shirt_red", "shirt_blue", "gk_shirt_green", "gk_shirt_yellow" })
            {
                var model = ScriptableObject.CreateInstance<CharacterCustomizationModelSO>();
                model.name = tag;
                characters.AllCharacterCustomizationModels.Add(model);
            }

            // The customize page: an item for each of the slot's items, under its items.
            var customize = uiRoot.CustomizePage;
            Object.DestroyImmediate(customize.itemPrefab.gameObject);
            customize.itemPrefab = ShopPrefab<UICustomizationItemData>("CustomizationItem").GetComponent<UICustomizationItemData>();
            customize.itemsParent = Rect("Items", customize.transform, 1080, 1200);

            // The balls panel: its currency bar, section and enter animations, and a scroller of rows of three balls.
            var balls = uiRoot.ballsPanel.GetComponent<UIBallsPanel>();
            balls.currencyBarPrefab = Prefab<UICurrencyBar>("CurrencyBar");
            var section = balls.BallsSection.AddComponent<Animation>();
            foreach (string clip in new[] { "shop_section_enter", "shop_section_exit" })
                section.AddClip(new AnimationClip { name = clip, length = 0.3f }, clip);
            EnterExit(balls.anim);
            Object.DestroyImmediate(balls.newScroller.gameObject);
            var scroller = Rect("BallsScroller", balls.transform, 1080, 1200);
            scroller.gameObject.AddComponent<Canvas>();
            scroller.gameObject.AddComponent<CanvasGroup>();
            balls.newScroller = (ContentScrollerUI)Wire(scroller.gameObject.AddComponent<ContentScrollerUI>(), 0);
            var row = Rect("BallsRow", Prefabs, 1080, 400);
            for (int i = 0; i < 3; i++)
            {
                var slot = Rect("Slot" + i, row, 360, 400);
                slot.gameObject.AddComponent<CanvasGroup>();
                var item = Rect("BallItem", slot, 360, 400).gameObject.AddComponent<UIBallItem>();
                foreach (string stat in new[] { "ballStat1", "ballStat2", "ballStat3" })
                {
                    var bars = Inactive(stat, item.transform).transform;
                    foreach (string name in new[] { "stat_tick_backgorund", "stat_tick_active", "stat_tick_upgrade" })
                    {
                        var ticks = Inactive(name, bars).transform;
                        if (name == "stat_tick_upgrade") ticks.gameObject.AddComponent<Animation>();
                        for (int t = 0; t < 5; t++) Inactive("tick", ticks).AddComponent<Image>();
                    }
                    Inactive("tfStatLabel", bars).AddComponent<Text>();
                    typeof(UIBallItem).GetField(stat).SetValue(item, bars);
                }
                Wire(item, 1);
                foreach (Text label in new[] { item.tfName, item.tfExp, item.tfLevel }) label.gameObject.AddComponent<Outline>();
                var enter = Inactive("enter_anim", item.upgradeButton.transform);
                enter.AddComponent<CanvasGroup>();
                var show = enter.AddComponent<Animation>();
                show.clip = new AnimationClip { name = "token_upgrade_show", length = 0.5f };
                show.AddClip(show.clip, show.clip.name);
                var barMask = Inactive("BarMask", item.transform);
                barMask.AddComponent<RectMask2D>();
                item.barLightFX.transform.SetParent(barMask.transform, false);
            }
            balls.newScroller.prefab = row.gameObject;
            var street = ScriptableObject.CreateInstance<BallCustomizationModelSO>(); // the second served ball's model, blank
            street.name = "street";
            characters.AllBallCustomizationModels.Add(street);
            // Its ball's colours and art by category (the common one's for all).
            managers.GetComponent<UIData>().ballsCategorysSpecs.Add(new BallsManager.UIBallCategoryData());
        }
    }
}
