/*
 * Debug helper that watches CustomizationDownloadsManager's might-have-something-to-do flag and,
 * on start and on each change of that flag, walks all customization item ids from
 * CharacterCustomizationManager and fetches the data of items whose model is null.
 */
using System.Collections.Generic;
using UnityEngine;

public class TestCustomizationItemsModel : MonoBehaviour 
{
    public void Start()
    {
        mightHaveSomethingToDoOldValue = CustomizationDownloadsManager.Get().GetMightHaveSomethingToDo();
        PrintCustomizationItemsState();
    }

    public void Update()
    {
        // Polled every frame; the stored value is refreshed before the walk, so each change
        // triggers it once.
        if(mightHaveSomethingToDoOldValue!= CustomizationDownloadsManager.Get().GetMightHaveSomethingToDo())
        {
            mightHaveSomethingToDoOldValue = CustomizationDownloadsManager.Get().GetMightHaveSomethingToDo();
            PrintCustomizationItemsState();
        }
    }
    
    public void PrintCustomizationItemsState()
    {
        List<int> keys = Manager<CharacterCustomizationManager>.Get().GetCustomizationItemIds();

        for (int i = 0; i < keys.Count; ++i)
        { 
            if(Manager<CharacterCustomizationManager>.Get().GetCustomizationItem(keys[i]).model == null)
            {
                CustomizationItemData customizationData = Manager<CharacterCustomizationManager>.Get().GetCustomizationItem( keys[i] );
            }
        }
    }

    bool mightHaveSomethingToDoOldValue = false;
}
