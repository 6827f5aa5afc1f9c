/*
 * Connects stored player customization data to the customization handlers, one handler per slot,
 * with slot id 1 used for the ball. ApplyData pushes stored equipped ids, fallbacks and writing
 * texts into each handler, on Awake and whenever new server data arrives. The initialization
 * callback does the same for handlers that finish later, since ApplyData only equips initialized
 * handlers. Equip, Unequip, Write and the temp-state methods change a handler and then write its
 * resulting state back to the data holder. ApplyData also ranks asset-bundle packages for download
 * by whether their items are equipped or only owned.
 */
namespace soccer
{
	using System.Collections.Generic;
	using DALTETEC.Core;
	using soccer;
	using UnityEngine;

	public class PlayerCustomizationDataManager : Manager<PlayerCustomizationDataManager>
	{
		/// <summary>
		/// Looked up by linear scan on slotId; when ids repeat, the per-slot methods use the first
		/// match, while ApplyData touches every entry.
		/// </summary>
		public List<CustomizationHandlerSlot> AllCustomizationHandlerSlots;
		
		public void Awake()
		{
			// Handlers are subscribed before ApplyData so initializations finishing later are
			// still caught. Every slot needs a non-null handler here.
			base.Awake();
			for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
			{
				AllCustomizationHandlerSlots[i].customizationHandler.OnInitializationFinished += CustomizationHandler_OnInitializationFinished;
			}
			ApplyData();
			// Subscribed last, so server data that arrives later re-runs ApplyData.
			Manager<PlayerCustomizationDataHolder>.Get().OnNewPlayerDataReceivedFromServer += PlayerCustomizationDataManager_OnNewDataReceivedFromServer;
		}

		private void PlayerCustomizationDataManager_OnNewDataReceivedFromServer(object sender, System.EventArgs e)
		{
			ApplyData();
		}

		/// <summary>
		/// Matches the sender against slot handlers by reference; a sender that is not in any slot
		/// changes nothing. The matching slot is marked initialized and gets temp fallbacks
		/// enabled. If player data is ready, that slot then receives its fallbacks, items and texts
		/// with the same branching as ApplyData.
		/// </summary>
		private void CustomizationHandler_OnInitializationFinished(object sender, System.EventArgs e)
		{
			for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
			{
				if (AllCustomizationHandlerSlots[i].customizationHandler == (sender as CharacterCustomizationHandler))
				{
					AllCustomizationHandlerSlots[i].customizationHandler.EnableTempFallbacks = true;
					AllCustomizationHandlerSlots[i].handlerInitialized = true;
					// If data is not ready yet, nothing is applied here. The later server-data
					// event calls ApplyData, which now sees handlerInitialized set.
					if (Manager<PlayerCustomizationDataHolder>.Get().PlayerDataReady())
					{
						List<int> equippedItemsIds = Manager<PlayerCustomizationDataHolder>.Get().GetDataList(AllCustomizationHandlerSlots[i].slotId);
						List<Tuple<int, int>> fallbackDict = Manager<PlayerCustomizationDataHolder>.Get().GetDataFallbacks(AllCustomizationHandlerSlots[i].slotId);
						List<string> texts = Manager<PlayerCustomizationDataHolder>.Get().GetWritingList(AllCustomizationHandlerSlots[i].slotId);
						if (fallbackDict != null)
						{
							AllCustomizationHandlerSlots[i].customizationHandler.SetTempFallbackDictionary(fallbackDict);
						}
						if (equippedItemsIds != null)
						{
							if (texts != null)
							{
								// Texts are filtered in place through ref before they reach the
								// handler.
								Manager<CharacterCustomizationManager>.Get().FilterStringsForWriting(ref texts);
								AllCustomizationHandlerSlots[i].customizationHandler.SetEquippedItemsAndWriteInstances(equippedItemsIds, texts);
							}
							else
							{
								AllCustomizationHandlerSlots[i].customizationHandler.SetEquippedItems(equippedItemsIds);
							}
						}
						else if (texts != null)
						{
							Manager<CharacterCustomizationManager>.Get().FilterStringsForWriting(ref texts);
							AllCustomizationHandlerSlots[i].customizationHandler.SetWriteInstances(texts);
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing until the holder reports data ready. The first id in slot 1 is equipped as
		/// the ball. Equipped ids from every handler slot are gathered before the initialization
		/// check, so download priorities include slots whose handlers are not ready.
		/// </summary>
		public void ApplyData()
		{
			if (!Manager<PlayerCustomizationDataHolder>.Get().PlayerDataReady())
			{
				return;
			}
			List<int> ballDataList = Manager<PlayerCustomizationDataHolder>.Get().GetDataList(1);
			if (ballDataList != null && ballDataList.Count > 0)
			{
				Manager<BallsCustomizationDataManager>.Get().EquipPlayerBall(ballDataList[0]);
				Manager<BallsManager>.Get().onEquipBall(ballDataList[0]);
			}
			List<int> allEquippedItems = new List<int>();
			for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
			{
				List<int> equippedItemsIds = Manager<PlayerCustomizationDataHolder>.Get().GetDataList(AllCustomizationHandlerSlots[i].slotId);
				if (equippedItemsIds != null)
				{
					allEquippedItems.AddRange(equippedItemsIds);
				}
				List<Tuple<int, int>> fallbackDict = Manager<PlayerCustomizationDataHolder>.Get().GetDataFallbacks(AllCustomizationHandlerSlots[i].slotId);
				List<string> texts = Manager<PlayerCustomizationDataHolder>.Get().GetWritingList(AllCustomizationHandlerSlots[i].slotId);
				if (fallbackDict != null)
				{
					// Fallbacks are applied whether or not the handler is initialized; items and
					// texts are not.
					AllCustomizationHandlerSlots[i].customizationHandler.SetTempFallbackDictionary(fallbackDict);
				}
				if (equippedItemsIds != null && AllCustomizationHandlerSlots[i].handlerInitialized)
				{
					if (texts != null)
					{
						Manager<CharacterCustomizationManager>.Get().FilterStringsForWriting(ref texts);
						AllCustomizationHandlerSlots[i].customizationHandler.SetEquippedItemsAndWriteInstances(equippedItemsIds, texts);
					}
					else
					{
						AllCustomizationHandlerSlots[i].customizationHandler.SetEquippedItems(equippedItemsIds);
					}
				}
				else if (texts != null && AllCustomizationHandlerSlots[i].handlerInitialized)
				{
					Manager<CharacterCustomizationManager>.Get().FilterStringsForWriting(ref texts);
					AllCustomizationHandlerSlots[i].customizationHandler.SetWriteInstances(texts);
				}
			}
			// -1 stands for no ball and is compared against each ball's id in
			// SetAssetBundlesPriorities.
			int equippedBall = (ballDataList != null && ballDataList.Count > 0) ? ballDataList[0] : -1;
			this.SetAssetBundlesPriorities(allEquippedItems, equippedBall);
		}

		/// <summary>
		/// Sorts packages into a hard list (equipped) and a light list (owned but not equipped),
		/// each package listed once; empty and "none" packages are ignored. A package claimed by
		/// any equipped item moves from light to hard and never returns to light. Example: owned
		/// item A in package P, then equipped item B in P, gives light={P} and then hard={P},
		/// light={}. Balls follow the same rules, with ownership meaning Quantity above zero.
		/// </summary>
		private void SetAssetBundlesPriorities(List<int> allEquippedItems, int equippedBall)
		{
			List<int> allItemIds = Manager<CharacterCustomizationManager>.Get().GetCustomizationItemIds();
			List<string> hardPackagesList = new List<string>();
			List<string> lightPackagesList = new List<string>();
			for (int i = 0; i < allItemIds.Count; i++)
			{
				CustomizationItemData currentItem = Manager<CharacterCustomizationManager>.Get().GetCustomizationItem(allItemIds[i]);
				if (!string.IsNullOrEmpty(currentItem.package) && !currentItem.package.Equals("none"))
				{
					//equipped items have to use hard download
					if (allEquippedItems.Contains(currentItem.id))
					{
						if (!hardPackagesList.Contains(currentItem.package))
						{
							hardPackagesList.Add(currentItem.package);
							if (lightPackagesList.Contains(currentItem.package))
							{
								lightPackagesList.Remove(currentItem.package);
							}
						}
					}
					//owned items not equipped can use light download
					else if ((PlayerData.Instance.OwnProduct(currentItem.id))
					         && (!hardPackagesList.Contains(currentItem.package))
					         && (!lightPackagesList.Contains(currentItem.package)))
					{
						lightPackagesList.Add(currentItem.package);
					}
				}
			}

			List<int> allBallIds = Manager<BallsManager>.Get().GetBallIds();
			for (int i = 0; i < allBallIds.Count; i++)
			{
				BallJsonData currentBallData = Manager<BallsManager>.Get().GetBallJsonData(allBallIds[i]);
				BallObj currentBall = Manager<BallsManager>.Get().GetBall(allBallIds[i]);

				if (!string.IsNullOrEmpty(currentBallData.package) && !currentBallData.package.Equals("none"))
				{
					//equipped balls have to use hard download
					if (equippedBall == currentBallData.id)
					{
						if (!hardPackagesList.Contains(currentBallData.package))
						{
							hardPackagesList.Add(currentBallData.package);
							if (lightPackagesList.Contains(currentBallData.package))
							{
								lightPackagesList.Remove(currentBallData.package);
							}
						}
					}
					//owned balls not equipped can use light download
					else if ((currentBall.Quantity > 0)
					         && (!hardPackagesList.Contains(currentBallData.package))
					         && (!lightPackagesList.Contains(currentBallData.package)))
					{
						lightPackagesList.Add(currentBallData.package);
					}
				}
			}

			CustomizationDownloadsManager.Get().SetRequestsPriority(hardPackagesList, lightPackagesList, false);

		}

		/// <summary>
		/// Only the first slot with a matching id saves; an unknown id does nothing.
		/// </summary>
		public void SaveTmpState(int slotId)
		{
			for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
			{
				if (AllCustomizationHandlerSlots[i].slotId == slotId)
				{
					AllCustomizationHandlerSlots[i].customizationHandler.SaveTempState();
					break;
				}
			}
		}

		/// <summary>
		/// After restoring, the handler's equipped items and fallbacks are written back so the
		/// holder matches the handler again.
		/// </summary>
		public void RestoreSavedTempState(int slotId)
		{
			for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
			{
				if (AllCustomizationHandlerSlots[i].slotId == slotId)
				{
					AllCustomizationHandlerSlots[i].customizationHandler.RestoreSavedTempState();
					Manager<PlayerCustomizationDataHolder>.Get().SetDataList(AllCustomizationHandlerSlots[i].slotId, AllCustomizationHandlerSlots[i].customizationHandler.GetEquippedItems(), AllCustomizationHandlerSlots[i].customizationHandler.GetTempFallbackDictionary());
					break;
				}
			}
		}

		/// <summary>
		/// Slot 1 goes to the ball manager and, on success, stores a one-item list with no
		/// fallbacks. For other slots, the handler's full resulting state is stored only when its
		/// Equip returns true.
		/// </summary>
		public void Equip(int slotId, int equipId)
		{
			if (slotId == 1)
			{
				if (Manager<BallsCustomizationDataManager>.Get().EquipPlayerBall(equipId))
				{
					List<int> equippedBalls = new List<int>();
					equippedBalls.Add(equipId);
					Manager<PlayerCustomizationDataHolder>.Get().SetDataList(1, equippedBalls, null);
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
							Manager<PlayerCustomizationDataHolder>.Get().SetDataList(AllCustomizationHandlerSlots[i].slotId, AllCustomizationHandlerSlots[i].customizationHandler.GetEquippedItems(), AllCustomizationHandlerSlots[i].customizationHandler.GetTempFallbackDictionary());
						}
						break;
					}
				}
			}
		}

		public void Unequip(int slotId, int equipId)
		{
			//balls don't support null
			if (slotId == 1)
			{
				return;
			}
			for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
			{
				if (AllCustomizationHandlerSlots[i].slotId == slotId)
				{
					if (AllCustomizationHandlerSlots[i].customizationHandler.Unequip(equipId))
					{
						Manager<PlayerCustomizationDataHolder>.Get().SetDataList(AllCustomizationHandlerSlots[i].slotId, AllCustomizationHandlerSlots[i].customizationHandler.GetEquippedItems(), AllCustomizationHandlerSlots[i].customizationHandler.GetTempFallbackDictionary());
					}
					break;
				}
			}
		}

		/// <summary>
		/// Returns false for an unknown slot id, as HasOfficialKit does;
		/// GetOfficialKitEquippedItems returns null instead.
		/// </summary>
		public bool IsEquipped(int slotId, int equipId)
		{
			for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
			{
				if (AllCustomizationHandlerSlots[i].slotId == slotId)
				{
					return AllCustomizationHandlerSlots[i].customizationHandler.IsEquipped(equipId);
				}
			}
			return false;
		}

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

		public List<int> GetOfficialKitEquippedItems(int slotId)
		{
			for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
			{
				if (AllCustomizationHandlerSlots[i].slotId == slotId)
				{
					return AllCustomizationHandlerSlots[i].customizationHandler.GetOfficialKitEquippedItems();
				}
			}
			return null;
		}

		/// <summary>
		/// The value is filtered for its instance index before the slot is looked up. It is then
		/// placed at that index in the stored list, padded with empty strings as needed. Example:
		/// with 1 stored text and instance 3, two empty entries are added and the value becomes
		/// element 3. The list goes to the handler and then back to the holder.
		/// </summary>
		public void Write(int slotId, int instance, string value)
		{
			value = Manager<CharacterCustomizationManager>.Get().FilterStringForWriting(instance, value);
			for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
			{
				if (AllCustomizationHandlerSlots[i].slotId == slotId)
				{
					List<string> texts = Manager<PlayerCustomizationDataHolder>.Get().GetWritingList(slotId) ?? new List<string>();
					if (texts.Count > instance)
					{
						texts[instance] = value;
					}
					else
					{
						while (texts.Count < instance)
						{
							texts.Add(string.Empty);
						}
						texts.Add(value);
					}
					AllCustomizationHandlerSlots[i].customizationHandler.SetWriteInstances(texts);
					Manager<PlayerCustomizationDataHolder>.Get().SetWritingList(AllCustomizationHandlerSlots[i].slotId, texts);
					break;
				}
			}
		}

		//if the text is the default player text, we give the possibility to partially override it
		public bool OverrideWritingsIfDefault(int slotId, int instance, string value)
		{
			// Replaces only an entry that is null or equals "player" ignoring case. A list too
			// short for the index is left unchanged but is still resent to the handler and holder.
			// Returns false when the slot or its stored list is missing.
			bool overrideSuccessful = false;
			value = Manager<CharacterCustomizationManager>.Get().FilterStringForWriting(instance, value);
			for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
			{
				if (AllCustomizationHandlerSlots[i].slotId == slotId)
				{
					List<string> texts = Manager<PlayerCustomizationDataHolder>.Get().GetWritingList(slotId);
					if (texts == null)
					{
						break;
					}
					if (texts.Count > instance)
					{
						if ((texts[instance] == null) || (texts[instance].ToLower().Equals("player")))
						{
							texts[instance] = value;
							overrideSuccessful = true;
						}
					}
					AllCustomizationHandlerSlots[i].customizationHandler.SetWriteInstances(texts);
					Manager<PlayerCustomizationDataHolder>.Get().SetWritingList(AllCustomizationHandlerSlots[i].slotId, texts);
					break;
				}
			}
			return overrideSuccessful;
		}

		/// <summary>
		/// First slot with the id, or null.
		/// </summary>
		public CharacterCustomizationHandler GetCustomizationHandlerForSlot(int slot)
		{
			for (int i = 0; i < AllCustomizationHandlerSlots.Count; i++)
			{
				if (AllCustomizationHandlerSlots[i].slotId == slot)
				{
					return AllCustomizationHandlerSlots[i].customizationHandler;
				} 
			}
			return null;
		}
		
		/// <summary>
		/// Reads the holder directly, so it needs no handler for the slot. A missing list or index
		/// gives an empty string.
		/// </summary>
		public string GetWriting(int slotId, int instance)
		{
			List<string> texts = Manager<PlayerCustomizationDataHolder>.Get().GetWritingList(slotId);
			if (texts != null && texts.Count > instance)
			{
				return texts[instance];
			}
			return string.Empty;
		}

		/// <summary>
		/// Sends whatever the holder currently stores; the edit methods above only update the
		/// holder locally.
		/// </summary>
		public void SynchServer()
		{
			Manager<PlayerCustomizationDataHolder>.Get().SendPlayerDataToServer();
		}

		/// <summary>
		/// Named slot ids 2 and 3, while the ball slot 1 is used as a literal throughout.
		/// </summary>
		public static class ProfileEditElementType { public const int KIT = 2, GK_KIT = 3; }
	}
}
