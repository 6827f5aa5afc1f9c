// The customization's parts of the main scene: the striker's and goalkeeper's customization slots, the served items' models,
// the customize page's item prefab and the balls panel's parts.
using UnityEngine;

namespace Host
{
    public static partial class Scenes
    {
        static partial void CustomizationParts(Transform uiManager, UIRoot uiRoot, GameObject managers)
        {
            // The characters dressed: the striker in slot 2 and the goalkeeper in slot 3, as the player's data holder reads them.
            var slots = managers.GetComponent<soccer.PlayerCustomizationDataManager>().AllCustomizationHandlerSlots;
            foreach (var (slot, character) in new[] { ((int)UICustomizePage.SlotEnum.striker, CharacterFilterFlag.Striker), ((int)UICustomizePage.SlotEnum.goalkeaper, CharacterFilterFlag.Goalkeeper) })
            {
                var handler = Add<CharacterCustomizationHandler>(Inactive(character + "Customization", managers.transform));
                handler.ThisCharacter = character;
                slots.Add(new CustomizationHandlerSlot { slotId = slot, customizationHandler = handler });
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
        }
    }
}
