/*
 * Applies the opponent's customization, read from PlayerCustomizationDataHolder, to a set of
 * character handler slots and to the opponent ball. Slot id 1 is handled as the ball: its first
 * listed item is equipped through BallsCustomizationDataManager rather than through a handler.
 * Data reaches a handler only once that handler has reported initialization, so it is pushed both
 * when a handler finishes initializing and whenever ApplyData runs, at Awake or on new server
 * data. Equip changes one slot and writes the result back to the data holder.
 */
using System.Collections.Generic;
using UnityEngine;

namespace soccer
{
    public class OpponentCustomizationDataManager : Manager<OpponentCustomizationDataManager>
    {
        /// <summary>
        /// Each entry pairs a slot id with its character handler and an initialized flag; lookups
        /// by slot id scan this list and use the first match.
        /// </summary>
        public List<CustomizationHandlerSlot> AllCustomizationHandlerSlots;

        public void Awake()
        {
            base.Awake();

            for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
            {
                // Subscribing here lets a handler that finishes initializing after Awake still
                // receive the opponent data in the callback.
                AllCustomizationHandlerSlots[i].customizationHandler.OnInitializationFinished += CustomizationHandler_OnInitializationFinished;
            }

            // Applies whatever data is already ready; slots whose handlers are not yet initialized
            // are skipped and filled later by the callback.
            ApplyData();

            // Each later server update re-runs ApplyData, so the ball and the initialized slots
            // follow the newest opponent data.
            Manager<PlayerCustomizationDataHolder>.Get().OnNewOpponentDataReceivedFromServer += OpponentCustomizationDataManager_OnNewOpponentDataReceivedFromServer;
        }
  
        private void OpponentCustomizationDataManager_OnNewOpponentDataReceivedFromServer(object sender, System.EventArgs e)
        {
            ApplyData();
        }

        /// <summary>
        /// Finds the slot whose handler raised the event by reference comparison, marks it
        /// initialized with temporary fallbacks turned off and, if opponent data is ready, pushes
        /// that slot's items and writing strings using whichever of the two lists exist.
        /// </summary>
        void CustomizationHandler_OnInitializationFinished(object sender, System.EventArgs e)
        {
            for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
            {
                if (AllCustomizationHandlerSlots[i].customizationHandler == (sender as CharacterCustomizationHandler))
                {
                    AllCustomizationHandlerSlots[i].customizationHandler.EnableTempFallbacks = false;
                    AllCustomizationHandlerSlots[i].handlerInitialized = true;

                    if (Manager<PlayerCustomizationDataHolder>.Get().OpponentDataReady())
                    {
                        List<int> characterItems = Manager<PlayerCustomizationDataHolder>.Get().GetOpponentDataList(AllCustomizationHandlerSlots[i].slotId);
                        List<string> writingItems = Manager<PlayerCustomizationDataHolder>.Get().GetOpponentWritingList(AllCustomizationHandlerSlots[i].slotId);
                        if (writingItems != null)
                        {
                            // The writing list is filtered in place through the ref argument
                            // before any handler sees it.
                            Manager<CharacterCustomizationManager>.Get().FilterStringsForWriting(ref writingItems);
                        }
                        // Both lists go in one call when both are present; otherwise only the
                        // non-null one is applied, and with neither the handler is left as it is.
                        if (characterItems != null && writingItems != null)
                        {
                            AllCustomizationHandlerSlots[i].customizationHandler.SetEquippedItemsAndWriteInstances(characterItems, writingItems);
                        }
                        else if (characterItems != null)
                        {
                            AllCustomizationHandlerSlots[i].customizationHandler.SetEquippedItems(characterItems);
                        }
                        else if (writingItems != null)
                        {
                            AllCustomizationHandlerSlots[i].customizationHandler.SetWriteInstances(writingItems);
                        }
                    }
                }
            }
        }

        public void ApplyData()
        {
            // Without ready data nothing changes; the next server notification calls this again.
            if (!Manager<PlayerCustomizationDataHolder>.Get().OpponentDataReady())
            {
                return;
            }

            // Slot 1 holds the ball and only its first item is equipped; an empty or missing list
            // leaves the ball unchanged.
            List<int> ballItems = Manager<PlayerCustomizationDataHolder>.Get().GetOpponentDataList(1);
            if (ballItems != null && ballItems.Count > 0)
            {
                Manager<BallsCustomizationDataManager>.Get().EquipOpponentBall(ballItems[0]);
            }

            for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
            {
                List<int> characterItems = Manager<PlayerCustomizationDataHolder>.Get().GetOpponentDataList(AllCustomizationHandlerSlots[i].slotId);
                List<string> writingItems = Manager<PlayerCustomizationDataHolder>.Get().GetOpponentWritingList(AllCustomizationHandlerSlots[i].slotId);
                // Item lists reach only initialized handlers, with the writing strings filtered
                // first when present.
                if (characterItems != null && AllCustomizationHandlerSlots[i].handlerInitialized)
                {
                    if (writingItems != null)
                    {
                        Manager<CharacterCustomizationManager>.Get().FilterStringsForWriting(ref writingItems);
                        AllCustomizationHandlerSlots[i].customizationHandler.SetEquippedItemsAndWriteInstances(characterItems, writingItems);
                    }
                    else
                    {
                        AllCustomizationHandlerSlots[i].customizationHandler.SetEquippedItems(characterItems);
                    }
                }
                else
                {
                    // With no item list, a writing list can still be applied on its own, again
                    // only to an initialized handler.
                    if (writingItems != null && AllCustomizationHandlerSlots[i].handlerInitialized)
                    {
                        Manager<CharacterCustomizationManager>.Get().FilterStringsForWriting(ref writingItems);
                        AllCustomizationHandlerSlots[i].customizationHandler.SetWriteInstances(writingItems);
                    }
                }
            }
        }

        /// <summary>
        /// Equips one item on a slot and, only when the equip succeeds, stores the slot's new state
        /// in the data holder.
        /// </summary>
        public void Equip(int slotId, int equipId)
        {
            if (slotId == 1)
            {
                if (Manager<BallsCustomizationDataManager>.Get().EquipOpponentBall(equipId))
                {
                    List<int> eqList = new List<int>();
                    eqList.Add(equipId);

                    // For the ball the stored list is replaced by the single new item, e.g.
                    // equipping item 7 stores [7].
                    Manager<PlayerCustomizationDataHolder>.Get().SetOpponentDataList(1, eqList);
                }
            }
            else
            {
                for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
                {
                    if (AllCustomizationHandlerSlots[i].slotId == slotId)
                    {
                        if (AllCustomizationHandlerSlots[i].customizationHandler.Equip(equipId))
                        {
                            // Stores the handler's full equipped list rather than just equipId, so
                            // the stored data matches what the handler reports after the equip.
                            Manager<PlayerCustomizationDataHolder>.Get().SetOpponentDataList(AllCustomizationHandlerSlots[i].slotId, AllCustomizationHandlerSlots[i].customizationHandler.GetEquippedItems());
                        }

                        // Only the first slot with a matching id is touched; an unknown slot id
                        // does nothing.
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Asks the first slot with this id whether an official kit is equipped; an unknown slot id
        /// gives false.
        /// </summary>
        public bool HasOfficialKit(int slotId)
        {
            for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
            {
                if (AllCustomizationHandlerSlots[i].slotId == slotId)
                {
                    return AllCustomizationHandlerSlots[i].customizationHandler.IsAnyOfficialKitEquipped();
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the official kit items of the first matching slot's handler, or null when no
        /// slot has this id.
        /// </summary>
        public List<int> GetOfficialKitEquippedItems(int slotId)
        {
            List<int> officialkititems = null;

            for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
            {
                if (AllCustomizationHandlerSlots[i].slotId == slotId)
                {
                    officialkititems = AllCustomizationHandlerSlots[i].customizationHandler.GetOfficialKitEquippedItems();
                    break;
                }
            }

            return officialkititems;
        }
    }
}
