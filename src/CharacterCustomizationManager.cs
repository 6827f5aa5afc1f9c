/*
 * Builds and serves the character-customization catalogue: it turns item, type and group JSON rows
 * into linked runtime objects, matches them to model assets by lowercased name, and answers lookup
 * and filter queries. Initialize() must run before any query, because every lookup dictionary is
 * created there. It creates all items, types and groups before cross-linking them, since each link
 * looks up entries of the other kinds. Bots get equipment sets from weighted random draws shaped
 * by a bot configuration, and writing strings for them. When the downloads manager reports
 * finished requests, a flag is set and the catalogue is rebuilt once the update is allowed.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Text.RegularExpressions;

public class CharacterCustomizationManager : Manager<CharacterCustomizationManager>, AssetBundleDownloadsManager.IListener
{
	/// <summary>
	/// Model assets matched to items by lowercased asset name; AddCharacterCustomizationModel
	/// appends here, and the next Initialize picks the new entries up.
	/// </summary>
	public List<CharacterCustomizationModelSO> AllCharacterCustomizationModels = new List<CharacterCustomizationModelSO>();
	public List<BallCustomizationModelSO> AllBallCustomizationModels = new List<BallCustomizationModelSO>();

	/// <summary>
	/// Handlers notified on every Initialize; Subscribe also brings a late subscriber up to date.
	/// </summary>
	private List<CharacterCustomizationHandler> subscribedHandlers;
	
	/// <summary>
	/// Raw JSON rows, kept across calls so the parameterless Initialize() can rebuild from the last
	/// data it was given.
	/// </summary>
	private Dictionary<int,CharacterCustomizationJsonData> itemsData;
	private Dictionary<int,CustomizationItemTypeJsonData> typesData;
	private Dictionary<int,CustomizationItemGroupJsonData> groupsData;
	private Dictionary<int,CustomizationBotConfiguration> botConfigurationData;
	/// <summary>
	/// Runtime objects built from the rows above, keyed by the same ids.
	/// </summary>
	private Dictionary<int,CustomizationItemData> allCustomizationItems;
	private Dictionary<int,CustomizationItemType> allCustomizationItemTypes;
	private Dictionary<int,CustomizationItemGroup> allCustomizationItemGroups;

	/// <summary>
	/// Tag lookups; for items a duplicate tag keeps the first item seen, while a duplicate type tag
	/// makes Dictionary.Add throw.
	/// </summary>
	private Dictionary<string,CustomizationItemData> allCustomizationItemsByTag;
	private Dictionary<string,CustomizationItemType> allCustomizationItemTypesByTag;
	/// <summary>
	/// Keys are lowercased asset names, so item tags are compared case-insensitively.
	/// </summary>
	private Dictionary<string,CharacterCustomizationModelSO> allModelsByTag;
	private Dictionary<string,BallCustomizationModelSO> allBallsByTag;
	/// <summary>
	/// Items whose model reports an official kit, grouped by that kit's hash; filled during
	/// CrossReferenceItems.
	/// </summary>
	private Dictionary<int,List<CustomizationItemData>> allCustomizationItemsByOfficialKit;
	
	/// <summary>
	/// One group per UI enum value; the first group parsed to a value wins.
	/// </summary>
	private Dictionary<CharacterCustomizationModelSO.EquipmentUIGroups,CustomizationItemGroup> allCustomizationItemGroupsByTag;

	/// <summary>
	/// Every mesh passed to AddAttachableMeshes, kept so handlers that subscribe later still
	/// receive them.
	/// </summary>
	private List<AttachableMesh> allAttachableMeshes;

	/// <summary>
	/// Indexed by writing id in FilterStringForWriting; only Awake fills it, with a single pattern
	/// at index 0.
	/// </summary>
	private List<Regex> writingExcludedCharactersRegexes;

	/// <summary>
	/// Set when downloads complete, cleared when the rebuild runs in OnUpdateContentAllowed.
	/// </summary>
	private bool ShouldUpdateContent = false;

	private void Awake()
	{
		base.Awake();

		subscribedHandlers = new List<CharacterCustomizationHandler>();

		writingExcludedCharactersRegexes = new List<Regex>();
		// Matches one character at a time from a set of punctuation, currency signs and the digits
		// 0-9, so Replace with an empty string strips each of them.
		writingExcludedCharactersRegexes.Add(new Regex("([_+,!@#°$£%^&*();\\\\/|<>\"§?\\[\\]{}=~€¥0-9])"));
	}

	public void Initialize()
	{
		// Null arguments keep the previously stored rows, so this rebuilds the catalogue from the
		// last data while picking up newly added models.
		Initialize(null, null, null, null);
	}	
	
	public void Initialize(Dictionary<int,CharacterCustomizationJsonData> itemsData, Dictionary<int,CustomizationItemTypeJsonData> typesData, Dictionary<int,CustomizationItemGroupJsonData> groupsData, Dictionary<int,CustomizationBotConfiguration> botConfigurationData)
	{
		// The model, ball and UI-group lookups are recreated on each call, so a rebuild drops
		// entries whose source has gone.
		allModelsByTag = new Dictionary<string,CharacterCustomizationModelSO>();
		allBallsByTag = new Dictionary<string, BallCustomizationModelSO>();
		allCustomizationItemGroupsByTag = new Dictionary<CharacterCustomizationModelSO.EquipmentUIGroups,CustomizationItemGroup>();

		if(itemsData!=null)
		{
			this.itemsData = itemsData;
		}
		if(typesData!=null)
		{
			this.typesData = typesData;
		}
		if(groupsData!=null)
		{
			this.groupsData = groupsData;
		}
		if(botConfigurationData!=null)
		{
			this.botConfigurationData = botConfigurationData;
		}
		
		// Models that are null, unnamed or share a lowercased name with an earlier one are
		// skipped; the first entry wins.
		for(int i=0;i<AllCharacterCustomizationModels.Count;i++)
		{
			if(AllCharacterCustomizationModels[i] != null && AllCharacterCustomizationModels[i].name != null && !allModelsByTag.ContainsKey(AllCharacterCustomizationModels[i].name.ToLower()))
			{
				allModelsByTag.Add(AllCharacterCustomizationModels[i].name.ToLower(), AllCharacterCustomizationModels[i]);
			}
		}
		
		for (int i=0; i<AllBallCustomizationModels.Count; i++)
		{
			if (AllBallCustomizationModels[i] != null && AllBallCustomizationModels[i].name != null && !allBallsByTag.ContainsKey(AllBallCustomizationModels[i].name.ToLower()))
			{
				allBallsByTag.Add(AllBallCustomizationModels[i].name.ToLower(), AllBallCustomizationModels[i]);
			}
		}

		allCustomizationItems = new Dictionary<int, CustomizationItemData>();
		allCustomizationItemsByTag = new Dictionary<string, CustomizationItemData>();
		// Items, then types, then groups are created before any cross-referencing, because
		// CrossReferenceItems and CrossReferenceItemTypes resolve ids against all three
		// dictionaries.
		GenerateCustomizationItems(this.itemsData);
		
		allCustomizationItemTypes = new Dictionary<int, CustomizationItemType>();
		allCustomizationItemTypesByTag = new Dictionary<string, CustomizationItemType>();
		GenerateCustomizationItemTypes(this.typesData);
		
		allCustomizationItemGroups = new Dictionary<int, CustomizationItemGroup>();
		GenerateCustomizationItemGroups(this.groupsData);

		// Must exist before CrossReferenceItems, which fills it while linking models.
		allCustomizationItemsByOfficialKit = new Dictionary<int, List<CustomizationItemData>>();

		CrossReferenceItems(this.itemsData);
		CrossReferenceItemTypes(this.typesData);
		CrossReferenceItemGroups(this.groupsData);

		// Handlers are initialized only after all linking, so they see a complete catalogue.
		for(int i=0;i<subscribedHandlers.Count;i++)
		{
			subscribedHandlers[i].Initialize();
		}

		// Subscribing only once keeps repeated rebuilds from registering this listener twice.
		if(!CustomizationDownloadsManager.Get().IsSubscribed(this))
		{
			CustomizationDownloadsManager.Get().Subscribe(this);
		}
	}

	/// <summary>
	/// A handler is added at most once; it gets all meshes collected so far, and is initialized at
	/// once if all three data sets have been loaded.
	/// </summary>
	public void Subscribe(CharacterCustomizationHandler subscriber)
	{
		if(!subscribedHandlers.Contains(subscriber))
		{
			subscribedHandlers.Add(subscriber);

			if(allAttachableMeshes!=null && allAttachableMeshes.Count>0)
			{
				subscriber.AddMeshesToAttach(allAttachableMeshes);
			}

			if(itemsData!=null && typesData!=null && groupsData!=null)
			{
				subscriber.Initialize();
			}
		}
	}

	public void Unsubscribe(CharacterCustomizationHandler subscriber)
	{
		if(subscribedHandlers.Contains(subscriber))
		{
			subscribedHandlers.Remove(subscriber);
		}
	}

	public void AddCharacterCustomizationModel(CharacterCustomizationModelSO characterCustomizationModel)
	{
		if(characterCustomizationModel == null)
		{
			return;
		}

		// The model is passed through CustomBundleItemsModifier before it is stored; it becomes
		// visible to items only after the next Initialize.
		CustomBundleItemsModifier.ModifyCustomizationItemModel(characterCustomizationModel);
		AllCharacterCustomizationModels.Add(characterCustomizationModel);
	}

	/// <summary>
	/// New meshes go to every current handler now and are stored for handlers that subscribe later.
	/// </summary>
	public void AddAttachableMeshes(List<AttachableMesh> newAttachableMeshes)
	{
		for(int i=0;i<subscribedHandlers.Count;i++)
		{
			subscribedHandlers[i].AddMeshesToAttach(newAttachableMeshes);
		}

		if(allAttachableMeshes==null)
		{
			allAttachableMeshes = new List<AttachableMesh>();
		}

		allAttachableMeshes.AddRange(newAttachableMeshes);
	}

	public List<int> GetCustomizationItemIds()
	{
		if (allCustomizationItems != null)
		{
			// Returns a fresh list, so callers may change it; before Initialize this yields an
			// empty list.
			return allCustomizationItems.Keys.ToList();
		}
		else
		{
			return new List<int>();
		}
	}

	public bool IsCustomizationItem(int id)
	{
		return allCustomizationItems.ContainsKey(id);
	}

	public CustomizationItemData GetCustomizationItem(int id)
	{
		if(allCustomizationItems.ContainsKey(id))
		{
			return allCustomizationItems[id];
		}

		return null;
	}
	
	/// <summary>
	/// Returns true if the request item is a customization item handled via external bundle AND its model was set up correctly
	/// </summary>
	public bool IsExternalCustomizationItemReady(int id)
	{
		if(allCustomizationItems.ContainsKey(id))
		{
			return allCustomizationItems[id].model!=null;
		}

		return false;
	}

	/// <summary>
	/// Collects each distinct non-empty package of the given items in first-seen order; unknown ids
	/// are skipped. Example: ids [1,2,3] with packages "a", "a" and empty give ["a"].
	/// </summary>
	public List<string> GetCustomizationItemsAssetBundlePacks(List<int> ids)
	{
		List<string> packs = new List<string>();

		if(ids==null)
		{
			return packs;
		}

		for(int i=0;i<ids.Count;i++)
		{
			if(allCustomizationItems.ContainsKey(ids[i])
			   && !string.IsNullOrEmpty(allCustomizationItems[ids[i]].package))
			{
				bool found = false;
				for(int j=0;j<packs.Count;j++)
				{
					if(packs[j].Equals(allCustomizationItems[ids[i]].package))
					{
						found = true;
						break;
					}
				}

				if(!found)
				{
					packs.Add(allCustomizationItems[ids[i]].package);
				}
			}
		}

		return packs;
	}

	public CustomizationItemData GetCustomizationItem(string tag)
	{
		if(allCustomizationItemsByTag.ContainsKey(tag))
		{
			return allCustomizationItemsByTag[tag];
		}
		
		return null;
	}
    /// <summary>
    /// Returns list of items associated with specific kit hash id.
    /// </summary>
    /// <param name="officialKitHash">Hash id that represents official kit.</param>
	public List<CustomizationItemData> GetCustomizationItemsOfOfficialKit(int officialKitHash)
	{
		if(allCustomizationItemsByOfficialKit.ContainsKey(officialKitHash))
		{
			return allCustomizationItemsByOfficialKit[officialKitHash];
		}

		return null;
	}

    /// <summary>
    /// Returns the ids of all item types.
    /// </summary>
    public List<int> GetCustomizationItemTypeIds() {
        return allCustomizationItemTypes.Keys.ToList();
    }

    public CustomizationItemType GetCustomizationItemType(int id)
	{
		if(allCustomizationItemTypes.ContainsKey(id))
		{
			return allCustomizationItemTypes[id];
		}

		return null;
	}

	public CustomizationItemType GetCustomizationItemType(string tag)
	{
		if(allCustomizationItemTypesByTag.ContainsKey(tag))
		{
			return allCustomizationItemTypesByTag[tag];
		}
		
		return null;
	}

	public List<int> GetCustomizationItemGroupIds()
	{
		return allCustomizationItemGroups.Keys.ToList();
	}

	public CustomizationItemGroup GetCustomizationItemGroup(int id)
	{
		if(allCustomizationItemGroups.ContainsKey(id))
		{
			return allCustomizationItemGroups[id];
		}
		
		return null;
	}

	/// <summary>
	/// Returns the group's own item list rather than a copy, so callers must not change it.
	/// </summary>
	public List<CustomizationItemData> GetFilteredItems(CharacterCustomizationModelSO.EquipmentUIGroups uiGroup)
	{
		if(allCustomizationItemGroupsByTag.ContainsKey(uiGroup))
		{
			return allCustomizationItemGroupsByTag[uiGroup].itemsInThisGroup;
		}
		else
		{
			return new List<CustomizationItemData>();
		}
	}
	
	/// <summary>
	/// Selects items whose character flags share at least one bit with the argument; items without
	/// a model are left out unless includeNotLoaded is set. Sorting here is ascending by
	/// sortingOrderInUi.
	/// </summary>
	public List<CustomizationItemData> GetFilteredItems(CharacterFilterFlag character, bool sortByUIOrder = false, bool includeNotLoaded = false)
	{
		List<CustomizationItemData> items = new List<CustomizationItemData>();
		
		foreach(KeyValuePair<int, CustomizationItemData> entry in allCustomizationItems)
		{
			if((entry.Value.availableForCharacters & character)!=0)
			{
				if(includeNotLoaded || entry.Value.model!=null)
				{
					items.Add(entry.Value);
				}
			}
		}
		
		if(sortByUIOrder)
		{
			items = items.OrderBy(i=>i.sortingOrderInUi).ToList();
		}
		
		return items;
	}
	
	/// <summary>
	/// Same filtering limited to one UI group, plus an ownership check through PlayerData when
	/// ownedByPlayer is set.
	/// </summary>
	public List<CustomizationItemData> GetFilteredItems(CharacterFilterFlag character, CharacterCustomizationModelSO.EquipmentUIGroups uiGroup, bool ownedByPlayer, bool sortByUIOrder = false, bool includeNotLoaded = false)
	{
		if (!allCustomizationItemGroupsByTag.ContainsKey(uiGroup))
		{
			return new List<CustomizationItemData>();
		}
		
		List<CustomizationItemData> items = new List<CustomizationItemData>();
		
		foreach(CustomizationItemData cid in allCustomizationItemGroupsByTag[uiGroup].itemsInThisGroup)
		{
			if((cid.availableForCharacters & character)!=0)
			{
				if(!ownedByPlayer || PlayerData.Instance.OwnProduct(cid.id))
				{
					if(includeNotLoaded || cid.model!=null)
					{
						items.Add(cid);
					}
				}
			}
		}
		
		if(sortByUIOrder)
		{
			// Sorted descending: a higher sortingOrderInUi comes first, and on ties the higher
			// rarity value comes first. Example: orders 5 and 2 give 5 then 2.
			items.Sort(
				(x, y) =>
				{
					if  (x.sortingOrderInUi == y.sortingOrderInUi)
					{
						return ((int)y.rarity).CompareTo((int)x.rarity);
					}
					else
					{
						return y.sortingOrderInUi.CompareTo(x.sortingOrderInUi);
					}
				}
			);
		}
		
		return items;
	}
	
	/// <summary>
	/// Scans every item, keeping only those of exactly the given rarity, then applies the same
	/// ownership, model and descending sort rules.
	/// </summary>
	public List<CustomizationItemData> GetFilteredItems(CharacterFilterFlag character, CustomizationItemRarity rarity, bool ownedByPlayer, bool sortByUIOrder = false, bool includeNotLoaded = false)
	{
		List<CustomizationItemData> items = new List<CustomizationItemData>();
		
		foreach(KeyValuePair<int, CustomizationItemData> entry in allCustomizationItems)
		{
			if((entry.Value.availableForCharacters & character)!=0
				&& (entry.Value.rarity == rarity))
			{
				if(!ownedByPlayer || PlayerData.Instance.OwnProduct(entry.Value.id))
				{
					if(includeNotLoaded || entry.Value.model!=null)
					{
						items.Add(entry.Value);
					}
				}
			}
		}
		
		if(sortByUIOrder)
		{
			items.Sort(
				(x, y) =>
				{
					if  (x.sortingOrderInUi == y.sortingOrderInUi)
					{
						return ((int)y.rarity).CompareTo((int)x.rarity);
					}
					else
					{
						return y.sortingOrderInUi.CompareTo(x.sortingOrderInUi);
					}
				}
			);
		}
		
		return items;
	}
	
	/// <summary>
	/// Scans only the items linked to the named type; an unknown type tag gives an empty list.
	/// </summary>
	public List<CustomizationItemData> GetFilteredItems(CharacterFilterFlag character, string typeTag, CustomizationItemRarity rarity, bool ownedByPlayer, bool sortByUIOrder = false, bool includeNotLoaded = false)
	{
		if(!allCustomizationItemTypesByTag.ContainsKey(typeTag))
		{
			return new List<CustomizationItemData>();
		}
		
		List<CustomizationItemData> items = new List<CustomizationItemData>();
		
		foreach(CustomizationItemData cid in allCustomizationItemTypesByTag[typeTag].itemsWithThisType)
		{
			if((cid.availableForCharacters & character)!=0
				&& (cid.rarity == rarity))
			{
				if(!ownedByPlayer || PlayerData.Instance.OwnProduct(cid.id))
				{
					if(includeNotLoaded || cid.model!=null)
					{
						items.Add(cid);
					}
				}
			}
		}
		
		if(sortByUIOrder)
		{
			items.Sort(
				(x, y) =>
				{
					if  (x.sortingOrderInUi == y.sortingOrderInUi)
					{
						return ((int)y.rarity).CompareTo((int)x.rarity);
					}
					else
					{
						return y.sortingOrderInUi.CompareTo(x.sortingOrderInUi);
					}
				}
			);
		}
		
		return items;
	}

	/// <summary>
	/// Gathers every configuration whose CanBeUsed accepts the characters and level, then picks one
	/// uniformly; null when none fits.
	/// </summary>
	public CustomizationBotConfiguration FindBotConfiguration(CharacterFilterFlag characters, int botLevel)
	{
		CustomizationBotConfiguration config = null;

		List<CustomizationBotConfiguration> validConfigs = new List<CustomizationBotConfiguration>();
		foreach(KeyValuePair<int,CustomizationBotConfiguration> item in botConfigurationData)
		{
			if(item.Value.CanBeUsed(characters, botLevel))
			{
				validConfigs.Add(item.Value);
			}
		}

		if(validConfigs.Count>0)
		{
			config = validConfigs[Random.Range(0,validConfigs.Count)];
		}

		return config;
	}

	/// <summary>
	/// Builds a bot's item id list: optionally a whole official kit, then for each allowed type in
	/// random order a chance-driven pick from rarity buckets, with forced and excluded item lists
	/// and running chance adjustments between types. Without a matching configuration it falls back
	/// to the simpler overload.
	/// </summary>
	public List<int> GenerateRandomEquipmentSet(CharacterFilterFlag characters, int botLevel)
	{
		CustomizationBotConfiguration config = FindBotConfiguration(characters, botLevel);
		
		if(config==null)
		{
			return GenerateRandomEquipmentSet(characters);
		}

		// One forced list and one excluded list are chosen at random for the whole set; -1 means
		// none applies.
		int forcedItemsConfigurationIndex = -1;
		if(config.forcedItemsConfigurations!=null && config.forcedItemsConfigurations.Count>0)
		{
			forcedItemsConfigurationIndex = Random.Range(0,config.forcedItemsConfigurations.Count);
		}

		int excludedItemsConfigurationIndex = -1;
		if(config.excludedItemsConfigurations!=null && config.excludedItemsConfigurations.Count>0)
		{
			excludedItemsConfigurationIndex = Random.Range(0,config.excludedItemsConfigurations.Count);
		}
		
		
		List<int> equipmentSet = new List<int>();
		
		List<CustomizationItemData> itemsBySameRarity = new List<CustomizationItemData>();
		List<CustomizationItemData> itemsBySameRarity_Premium = new List<CustomizationItemData>();
		List<CustomizationItemData> itemsBySameRarity_VIP = new List<CustomizationItemData>();
		
		// Tag hashes of every model chosen so far; ExtractBestFitRandomCID scores candidates
		// against them so later picks fit earlier ones.
		List<int> allTagHashes = new List<int>();
		
		List<CustomizationItemType> officialKitItemTypes = new List<CustomizationItemType>();
		
		// The kit is picked by a random position in dictionary enumeration order; with no kits the
		// index is 0 and nothing is found.
		if(config.officialKitChance>0 && Random.value<config.officialKitChance)
		{
			int officialKitIndex = Random.Range(0, allCustomizationItemsByOfficialKit.Count);
			int officialKitCounter = 0;
			List<CustomizationItemData> officialKitItems = null;
			foreach(KeyValuePair<int, List<CustomizationItemData>> kitEntry in allCustomizationItemsByOfficialKit)
			{
				if(officialKitIndex == officialKitCounter)
				{
					officialKitItems = kitEntry.Value;
					break;
				}
				officialKitCounter++;
			}
			
			if(officialKitItems!=null)
			{
				for(int j=0;j<officialKitItems.Count;j++)
				{
					// The kit is all or nothing: one item without a model, not for these
					// characters, or not default when only defaults are allowed clears both the
					// set and the kit types.
					if(officialKitItems[j].model!=null && (officialKitItems[j].availableForCharacters & characters)!=0)
					{
						if(!config.useOnlyDefaults || officialKitItems[j].ownedByDefault)
						{
							equipmentSet.Add(officialKitItems[j].id);
							officialKitItemTypes.Add(officialKitItems[j].type);
						}
						else
						{
							equipmentSet.Clear();
							officialKitItemTypes.Clear();
							break;
						}
					}
					else
					{
						equipmentSet.Clear();
						officialKitItemTypes.Clear();
						break;
					}
				}
			}
		}
		
		string officialKitDebug = "Official Kit Items: ";
		for(int j=0;j<equipmentSet.Count;j++)
		{
			officialKitDebug += equipmentSet[j].ToString()+", ";
		}
		officialKitDebug = "Official Kit Types: ";
		for(int j=0;j<officialKitItemTypes.Count;j++)
		{
			officialKitDebug += officialKitItemTypes[j].typeTag.ToString()+", ";
		}

		List<CustomizationItemType> allValidTypes = new List<CustomizationItemType>();
		Dictionary<int, float> currentChanceChanges = new Dictionary<int, float>();
		// A type is a candidate if the configuration can equip it and, when a kit was taken, it is
		// not a kit type, excludes no kit type and does not exclude any kit item.
		foreach(KeyValuePair<int,CustomizationItemType> type in allCustomizationItemTypes)
		{
			if(!config.CanEquipType(type.Value))
			{
				continue;
			}

			if(officialKitItemTypes.Count>0)
			{
				if(officialKitItemTypes.Contains(type.Value))
				{
					continue;
				}
				
				bool typeFound = false;
				for(int j=0;j<type.Value.excludedTypes.Length && typeFound == false;j++)
				{
					for(int k=0;k<officialKitItemTypes.Count && typeFound == false;k++)
					{
						if(officialKitItemTypes[k].id == type.Value.excludedTypes[j].id)
						{
							typeFound = true;
							break;
						}
					}
					if(typeFound)
					{
						continue;
					}
				}
				
				for(int j=0;j<type.Value.excludedItems.Length;j++)
				{
					if(equipmentSet.Contains(type.Value.excludedItems[j].id))
					{
						typeFound = true;
						break;
					}
				}
				if(typeFound)
				{
					continue;
				}
			}

			allValidTypes.Add(type.Value);
		}
		
		// Shuffling matters because each type's first pick removes the types it excludes and
		// shifts chances only for types that come after it.
		GameUtils.Shuffle(allValidTypes);
		
		for(int i=0;i<allValidTypes.Count;i++)
		{
			if(allValidTypes[i].itemsWithThisType == null || allValidTypes[i].itemsWithThisType.Count <=0)
			{
				continue;
			}

			itemsBySameRarity.Clear();
			itemsBySameRarity_Premium.Clear();
			itemsBySameRarity_VIP.Clear();
			
			// Candidates need a model, matching characters, default ownership when required, no
			// official kit of their own, and must not be barred by an equipped kit. Common goes to
			// the first bucket, premium to the second, every other rarity to the VIP bucket.
			for(int j=0;j<allValidTypes[i].itemsWithThisType.Count;j++)
			{
				if(allValidTypes[i].itemsWithThisType[j].model!=null 
					&& (allValidTypes[i].itemsWithThisType[j].availableForCharacters & characters)!=0
					&& (!config.useOnlyDefaults || allValidTypes[i].itemsWithThisType[j].ownedByDefault)
					&& (!allValidTypes[i].itemsWithThisType[j].model.HasOfficialKit())
					&& (officialKitItemTypes.Count == 0 || !allValidTypes[i].itemsWithThisType[j].model.unavailableIfOfficialKitEquipped))
				{
					if(allValidTypes[i].itemsWithThisType[j].rarity == CustomizationItemRarity.common)
					{
						itemsBySameRarity.Add(allValidTypes[i].itemsWithThisType[j]);
					}
					else if(allValidTypes[i].itemsWithThisType[j].rarity == CustomizationItemRarity.premium)
					{
						itemsBySameRarity_Premium.Add(allValidTypes[i].itemsWithThisType[j]);
					}
					else
					{
						itemsBySameRarity_VIP.Add(allValidTypes[i].itemsWithThisType[j]);
					}
				}
			}
			
			bool addFullOG = true;
			float equipChance = 0;

			bool forcePremium = false;
			bool forceVip = false;

			// If any bucket holds an item from the forced list, the type is equipped for sure and
			// that rarity is forced; common is checked first, then premium, then VIP.
			if(forcedItemsConfigurationIndex>=0 && config.forcedItemsConfigurations[forcedItemsConfigurationIndex].Count>0)
			{
				if(IsForced(itemsBySameRarity, config.forcedItemsConfigurations[forcedItemsConfigurationIndex]))
				{
					equipChance = 1;
				}
				else if(IsForced(itemsBySameRarity_Premium, config.forcedItemsConfigurations[forcedItemsConfigurationIndex]))
				{
					forcePremium = true;
					equipChance = 1;
				}
				else if(IsForced(itemsBySameRarity_VIP, config.forcedItemsConfigurations[forcedItemsConfigurationIndex]))
				{
					forceVip = true;
					equipChance = 1;
				}
			}

			if(excludedItemsConfigurationIndex>=0 && config.excludedItemsConfigurations[excludedItemsConfigurationIndex].Count>0)
			{
				List<int> currentExclusions = config.excludedItemsConfigurations[excludedItemsConfigurationIndex];
				for(int j=itemsBySameRarity.Count-1; j>=0;j--)
				{
					if(currentExclusions.Contains(itemsBySameRarity[j].id))
					{
						itemsBySameRarity.RemoveAt(j);
					}
				}
				for(int j=itemsBySameRarity_Premium.Count-1; j>=0;j--)
				{
					if(currentExclusions.Contains(itemsBySameRarity_Premium[j].id))
					{
						itemsBySameRarity_Premium.RemoveAt(j);
					}
				}
				for(int j=itemsBySameRarity_VIP.Count-1; j>=0;j--)
				{
					if(currentExclusions.Contains(itemsBySameRarity_VIP[j].id))
					{
						itemsBySameRarity_VIP.RemoveAt(j);
					}
				}
			}
			
			// Without forcing, the chance is the type's per-configuration value if present, else
			// its base value, plus any adjustments from earlier types clamped to 0..1. Example:
			// 0.5 with -0.3 gives 0.2; 0.5 with +0.8 gives 1.
			if(equipChance == 0)
			{
				if(allValidTypes[i].botEquipChanceByLevel.ContainsKey(config.id))
				{
					equipChance = allValidTypes[i].botEquipChanceByLevel[config.id];
				}
				else
				{
					equipChance = allValidTypes[i].botEquipChance;
				}
				
				if(currentChanceChanges.ContainsKey(allValidTypes[i].id))
				{
					equipChance += currentChanceChanges[allValidTypes[i].id];
					equipChance = Mathf.Min(Mathf.Max(equipChance,0),1);
				}
			}
			
			// Repeats while candidates remain and the roll succeeds; after the first pick only
			// types with the Multiple combo criterion keep going.
			while(itemsBySameRarity.Count+itemsBySameRarity_Premium.Count+itemsBySameRarity_VIP.Count > 0 && Random.value <= equipChance
			      && (addFullOG || allValidTypes[i].comboCriteria == CustomizationItemTypeComboCriteria.Multiple))
			{
				CustomizationItemData chosenCID = null;
				
				while(chosenCID == null)
				{
					// The wheel spans 0 to 100. Example with VIP 5 and premium 15: 3 picks VIP, 12
					// picks premium, 50 common. An empty bucket clears its force flag and falls
					// through to the next rarity.
					float rarityWheel = Random.value * 100f;
					if (rarityWheel < config.GetVipProbability() || forceVip || (config.GetVipProbability() > 0 && itemsBySameRarity_Premium.Count == 0 && itemsBySameRarity.Count == 0))
					{
						if (itemsBySameRarity_VIP.Count > 0)
						{
							chosenCID = ExtractBestFitRandomCID(ref itemsBySameRarity_VIP, allTagHashes, (forcedItemsConfigurationIndex>=0)?config.forcedItemsConfigurations[forcedItemsConfigurationIndex]:null, (excludedItemsConfigurationIndex>=0)?config.excludedItemsConfigurations[excludedItemsConfigurationIndex]:null, (config.overrideFullRandomChance>=0)?config.overrideFullRandomChance:allValidTypes[i].botFullRandomChance);
							break;
						}
						else
						{
							forceVip = false;
						}
					}
					if (rarityWheel < config.GetVipProbability() + config.GetPremiumProbability() || forcePremium || (config.GetPremiumProbability() > 0 && itemsBySameRarity.Count == 0))
					{
						if (itemsBySameRarity_Premium.Count > 0)
						{
							chosenCID = ExtractBestFitRandomCID(ref itemsBySameRarity_Premium, allTagHashes, (forcedItemsConfigurationIndex>=0)?config.forcedItemsConfigurations[forcedItemsConfigurationIndex]:null, (excludedItemsConfigurationIndex>=0)?config.excludedItemsConfigurations[excludedItemsConfigurationIndex]:null, (config.overrideFullRandomChance>=0)?config.overrideFullRandomChance:allValidTypes[i].botFullRandomChance);
							break;
						}
						else
						{
							forcePremium = false;
						}

					}

					if (itemsBySameRarity.Count > 0)
					{
						chosenCID = ExtractBestFitRandomCID (ref itemsBySameRarity, allTagHashes, (forcedItemsConfigurationIndex>=0)?config.forcedItemsConfigurations[forcedItemsConfigurationIndex]:null, (excludedItemsConfigurationIndex>=0)?config.excludedItemsConfigurations[excludedItemsConfigurationIndex]:null, (config.overrideFullRandomChance>=0)?config.overrideFullRandomChance:allValidTypes[i].botFullRandomChance);
						break;							
					}

					// When no bucket gave an item and the type's base chance is below 1, the draw
					// ends without a pick; otherwise another wheel roll is made.
					if(allValidTypes[i].botEquipChance<1)
					{
						break;
					}
				}
				
				if(chosenCID == null)
				{
					continue;
				}
				
				equipmentSet.Add(chosenCID.id);
				if(chosenCID.model!=null)
				{
					chosenCID.model.AddTagHashes(ref allTagHashes);
				}
				
				// Only a type's first pick removes later types it lists as excluded and adds its
				// temporary chance changes, keyed by type id, for types still to come.
				if(addFullOG)
				{
					for(int j=i+1;j<allValidTypes.Count;)	//Removing this type as candidate as the item says something about excluding all following types
					{
						if(allValidTypes[i].excludedTypes.Contains(allValidTypes[j]))
						{
							allValidTypes.RemoveAt(j);
						}
						else
						{
							j++;
						}
					}
					
					foreach(KeyValuePair<int, float> entry in allValidTypes[i].chanceTempChanges) //If full OG, make temp changes to subsequent types(e.g: hat will make helmets less probable)
					{
						if(currentChanceChanges.ContainsKey(entry.Key))
						{
							currentChanceChanges[entry.Key]+=entry.Value;
						}
						else
						{
							currentChanceChanges.Add(entry.Key,entry.Value);
						}
					}
				}
				
				addFullOG = false;
				
				// Each extra pick of the same type is less likely: 1, 0.7, 0.49, 0.343, 0.24,
				// 0.168, then below 0.15 it is set to 0.
				equipChance = (float)(equipChance*0.7f);
				
				if(equipChance<0.15)
				{
					equipChance = 0;
				}
			}
		}
		
		return equipmentSet;
	}

	/// <summary>
	/// True when any item of the list appears in the forced ids; a null forced list gives false.
	/// </summary>
	private bool IsForced(List<CustomizationItemData> list, List<int> forcedItems)
	{
		if(forcedItems!=null)
		{
			for(int i=0;i<list.Count;i++)
			{
				if(forcedItems.Contains(list[i].id))
				{
					return true;
				}
			}
		}

		return false;
	}
	
	/// <summary>
	/// Removes and returns one item from the list passed in. A forced item is returned first;
	/// excluded items are then dropped. With probability fullRandomChance the pick is weighted
	/// purely by multiplier; otherwise it is weighted among the items tied for the best score
	/// against the chosen tags.
	/// </summary>
	private CustomizationItemData ExtractBestFitRandomCID(ref List<CustomizationItemData> cids, List<int> tagHashes, List<int> forcedItems, List<int> excludedItems, float fullRandomChance = 0)
	{
		if(forcedItems!=null)
		{
			for(int i=0;i<cids.Count;i++)
			{
				if(forcedItems.Contains(cids[i].id))
				{
					CustomizationItemData cidFinal = cids[i];
					cids.RemoveAt(i);
					return cidFinal;
				}
			}
		}

		if(excludedItems!=null)
		{
			for(int i=cids.Count-1;i>=0;i--)
			{
				if(excludedItems.Contains(cids[i].id))
				{
					cids.RemoveAt(i);
				}
			}
		}

		if(Random.value < fullRandomChance)
		{
			int index = GetRandomItemWithWeight(cids);
			if(index >= 0)
			{
				CustomizationItemData cidFinal = cids[index];
				cids.RemoveAt(index);
				return cidFinal;
			}
			return null;
		}
		
		// Ordered ascending by score, so the best-scoring items end up at the tail.
		List<CustomizationItemData> cidsOrdered = cids.OrderBy(item=>(item.model==null)?0:item.model.GetScore(tagHashes)).ToList();
		
		// Walks back from the last item while earlier scores are not lower, so the window covers
		// the run tied with the top score. Example: scores [1,3,3] give start index 1 and a window
		// of two items.
		int chosenIndexStart = cidsOrdered.Count-1;
		int lastRandomScore = (cidsOrdered[chosenIndexStart].model==null)?0:cidsOrdered[chosenIndexStart].model.GetLastScore();
		while(chosenIndexStart>0)
		{
			chosenIndexStart--;
			if(((cidsOrdered[chosenIndexStart].model==null)?0:cidsOrdered[chosenIndexStart].model.GetLastScore()) < lastRandomScore)
			{
				chosenIndexStart++;
				break;
			}
		}
		
		int randomIndex = GetRandomItemWithWeight(cidsOrdered.SubList(chosenIndexStart,cidsOrdered.Count-chosenIndexStart));
		
		CustomizationItemData cid = cidsOrdered[chosenIndexStart + randomIndex];
		
		cids.Remove(cid);
		
		return cid;
	}
	
	/// <summary>
	/// Returns an index chosen with probability proportional to botEquipChanceMultiplier, or -1 for
	/// an empty list. Example: weights [1,2,1] total 4; a roll of 2.5 passes the running sums 1 and
	/// 3 and gives index 1.
	/// </summary>
	public int GetRandomItemWithWeight(List<CustomizationItemData> list)
	{
		float weight = 0;
		
		for(int i=0;i<list.Count;i++)
		{
			weight += list[i].botEquipChanceMultiplier;
		}
		
		float randomWeight = Random.Range(0,weight);
		
		float sum = 0;
		
		for(int i=0;i<list.Count;i++)
		{
			sum+= list[i].botEquipChanceMultiplier;
			if(randomWeight<=sum)
			{
				return i;
			}
		}
		
		
		// Reached only through float rounding, or with -1 for an empty list.
		return list.Count-1;
	}

	/// <summary>
	/// Simple fallback without a configuration: types in dictionary order, with a uniform pick
	/// among items for these characters. Model presence is not checked here.
	/// </summary>
	public List<int> GenerateRandomEquipmentSet(CharacterFilterFlag characters)
	{
		List<int> equipmentSet = new List<int>();

		List<int> types = GetCustomizationItemTypeIds();

		List<CustomizationItemData> candidatesForType = new List<CustomizationItemData>();
		for (int i=0; i<types.Count; i++)
		{
			CustomizationItemType currentType = GetCustomizationItemType(types[i]);
			if(currentType.itemsWithThisType == null || currentType.itemsWithThisType.Count == 0)
			{
				continue;
			}

			// Types with an unequip fallback item always get a pick, others only about a third of
			// the time.
			float randomEquipmentChance = 1;
			if(currentType.unequipFallback!=null)
			{
				randomEquipmentChance = 1;
			}
			else
			{
				randomEquipmentChance = 0.33f;
			}

			if(Random.value < randomEquipmentChance)
			{
				candidatesForType.Clear();

				for(int j=0; j<currentType.itemsWithThisType.Count; j++)
				{
					if((currentType.itemsWithThisType[j].availableForCharacters & characters)!=0)
					{
						candidatesForType.Add(currentType.itemsWithThisType[j]);
					}
				}

				if(candidatesForType.Count>0)
				{
					equipmentSet.Add(candidatesForType[Random.Range(0,candidatesForType.Count)].id);
				}
			}
		}

		return equipmentSet;
	}
	
	/// <summary>
	/// Joins the ids with commas and no spaces; [3,7] gives "3,7" and an empty set gives an empty
	/// string.
	/// </summary>
	public string GenerateRandomEquipmentSetCSV(CharacterFilterFlag characters)
	{
		List<int> randomEquipmentSet = GenerateRandomEquipmentSet(characters);
		string writing = string.Empty;
		for(int i=0;i<randomEquipmentSet.Count;i++)
		{
			if(i>0)
			{
				writing+=",";
			}

			writing+=randomEquipmentSet[i].ToString();
		}

		return writing;
	}
	
	public string GenerateRandomEquipmentSetCSV(CharacterFilterFlag characters, int botLevel)
	{
		List<int> randomEquipmentSet = GenerateRandomEquipmentSet(characters, botLevel);
		string writing = string.Empty;
		for(int i=0;i<randomEquipmentSet.Count;i++)
		{
			if(i>0)
			{
				writing+=",";
			}
			
			writing+=randomEquipmentSet[i].ToString();
		}
		
		return writing;
	}

	public string GenerateWritingSet(CharacterFilterFlag characters)
	{
		// Compared by equality, not by bit, so combined flags take the second branch.
		if(characters == CharacterFilterFlag.Striker)
		{
			return "Player, 10";
		}
		else
		{
			return "Player, 1";
		}
	}
	
	public string GenerateWritingSet(CharacterFilterFlag characters, int botLevel)
	{
		CustomizationBotConfiguration config = FindBotConfiguration(characters, botLevel);
		
		if(config==null)
		{
			return GenerateWritingSet(characters);
		}

		// With probability randomNumberChance the number is random from 0 to 99; otherwise the
		// fixed default from the overload above is used.
		if(Random.value<config.randomNumberChance)
		{
			return "Player, "+Random.Range(0,100);
		}
		else
		{
			return GenerateWritingSet(characters);
		}
	}

	/// <summary>
	/// Each string is filtered with the pattern at its own list index, and the list is changed in
	/// place.
	/// </summary>
	public void FilterStringsForWriting(ref List<string> originalStrings)
	{
		if(originalStrings!=null)
		{
			for(int i=0;i<originalStrings.Count; i++)
			{
				originalStrings[i] = FilterStringForWriting(i, originalStrings[i]);
			}
		}
	}

	public string FilterStringForWriting(int writingId, string originalString)
	{
		// Ids without a pattern return the string unchanged, so only index 0 is filtered.
		if(writingExcludedCharactersRegexes.Count > writingId)
		{
			Regex regex = writingExcludedCharactersRegexes[writingId];
			return regex.Replace(originalString, string.Empty);
		}

		return originalString;
	}

	private void GenerateCustomizationItems(Dictionary<int,CharacterCustomizationJsonData> itemsData)
	{
		// Copies the scalar fields only; type, group, default item and model links are filled
		// later by CrossReferenceItems.
		foreach(KeyValuePair<int, CharacterCustomizationJsonData> entry in itemsData)
		{
			CustomizationItemData cid = new CustomizationItemData()
			{
				id = entry.Value.id,
				tag = entry.Value.tag,
				rarity = entry.Value.rarity,
				availableForCharacters = entry.Value.availableForCharacters,
				sortingOrderInUi = entry.Value.sortingOrderInUi,
				botEquipChanceMultiplier = entry.Value.botEquipChanceMultiplier,
				minClientVersion = entry.Value.minClientVersion,
				maxClientVersion = entry.Value.maxClientVersion,
				package = entry.Value.package,
				foundInBags = entry.Value.foundInBags,
				ownedByDefault = entry.Value.ownedByDefault
			};

			allCustomizationItems.Add(cid.id, cid);

			if(!allCustomizationItemsByTag.ContainsKey(cid.tag))
			{
				allCustomizationItemsByTag.Add(cid.tag, cid);
			}
		}
	}
	
	private void GenerateCustomizationItemTypes(Dictionary<int,CustomizationItemTypeJsonData> typesData)
	{
		foreach(KeyValuePair<int, CustomizationItemTypeJsonData> entry in typesData)
		{
			CustomizationItemType cit = new CustomizationItemType()
			{
				id = entry.Value.id,
				typeTag = entry.Value.typeTag,
				comboCriteria = entry.Value.comboCriteria,
				neededItems = (entry.Value.neededItemsIds!=null)?new CustomizationItemData[entry.Value.neededItemsIds.Length]:new CustomizationItemData[0],
				excludedItems = (entry.Value.excludedItemsIds!=null)?new CustomizationItemData[entry.Value.excludedItemsIds.Length]:new CustomizationItemData[0],
				excludedTypes = (entry.Value.excludedTypesIds!=null)?new CustomizationItemType[entry.Value.excludedTypesIds.Length]:new CustomizationItemType[0],
				botEquipChanceByLevel = new Dictionary<int, float>(),
				chanceTempChanges = new Dictionary<int, float>(),
				botFullRandomChance = entry.Value.botFullRandomChance,
				itemsWithThisType = new List<CustomizationItemData>()			
			};
			
			// Parses "key:value" pairs split by ';', such as "3:0.2;5:-0.1", with invariant
			// culture; malformed pairs are skipped and repeated keys keep the last value. The keys
			// are later matched against type ids.
			if(!string.IsNullOrEmpty(entry.Value.chanceTempChanges))
			{
				string[] splitChances = entry.Value.chanceTempChanges.Split(';');
				for(int i=0; i<splitChances.Length; i++)
				{
					int level;
					float chance;
					string[] splitLevelAndChance = splitChances[i].Split(':');
					if(splitLevelAndChance.Length >= 2 
					   && int.TryParse(splitLevelAndChance[0], out level)
					   && float.TryParse(splitLevelAndChance[1], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out chance))
					{
						cit.chanceTempChanges[level] = chance;
					}
				}
			}

			// A bare number sets the base chance; "key:value" pairs set values keyed by
			// configuration id. Example: "0.4;2:0.8" gives a base of 0.4 and 0.8 for configuration
			// 2. An empty string gives 0.5.
			if(!string.IsNullOrEmpty(entry.Value.botEquipChance))
			{
				string[] splitChances = entry.Value.botEquipChance.Split(';');
				for(int i=0; i<splitChances.Length; i++)
				{
					int level;
					float chance;
					string[] splitLevelAndChance = splitChances[i].Split(':');
					if(splitLevelAndChance.Length == 1 && float.TryParse(splitLevelAndChance[0], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out chance))
					{
						cit.botEquipChance = chance;
					}
					else if(splitLevelAndChance.Length >= 2
					   && int.TryParse(splitLevelAndChance[0], out level)
					   && float.TryParse(splitLevelAndChance[1], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out chance))
					{
						cit.botEquipChanceByLevel[level] = chance;
					}
				}
			}
			else
			{
				cit.botEquipChance = 0.5f;
			}
			
			allCustomizationItemTypes.Add(cit.id, cit);
			
			allCustomizationItemTypesByTag.Add(cit.typeTag, cit);
		}
	}
	
	private void GenerateCustomizationItemGroups(Dictionary<int,CustomizationItemGroupJsonData> groupsData)
	{
		foreach(KeyValuePair<int, CustomizationItemGroupJsonData> entry in groupsData)
		{
			CustomizationItemGroup cig = new CustomizationItemGroup()
			{
				id = entry.Value.id,
				groupTag = entry.Value.groupTag,
				categoryTag = entry.Value.categoryTag,
				itemsInThisGroup = new List<CustomizationItemData>()
			};

			// Enum names are matched exactly; an unknown tag leaves the field at its default.
			if(System.Enum.IsDefined(typeof(CharacterCustomizationModelSO.EquipmentUIGroups), cig.groupTag))
			{
				cig.group = (CharacterCustomizationModelSO.EquipmentUIGroups)System.Enum.Parse(typeof(CharacterCustomizationModelSO.EquipmentUIGroups), cig.groupTag);
			}
			
			if(System.Enum.IsDefined(typeof(CharacterCustomizationModelSO.EquipmentUICategories), cig.categoryTag))
			{
				cig.category = (CharacterCustomizationModelSO.EquipmentUICategories)System.Enum.Parse(typeof(CharacterCustomizationModelSO.EquipmentUICategories), cig.categoryTag);
			}
			
			allCustomizationItemGroups.Add(cig.id, cig);
			
			// Groups whose tag matched no enum value all share the default value, so only the
			// first such group is indexed.
			if(!allCustomizationItemGroupsByTag.ContainsKey(cig.group))
			{
				allCustomizationItemGroupsByTag.Add(cig.group, cig);
			}
		}
	}

	private void CrossReferenceItems(Dictionary<int,CharacterCustomizationJsonData> itemsData)
	{
		foreach(KeyValuePair<int, CharacterCustomizationJsonData> entry in itemsData)
		{
			// Indexes by the same keys GenerateCustomizationItems added, so the two must be given
			// the same rows.
			CustomizationItemData cid = allCustomizationItems[entry.Key];
			
			if(allCustomizationItemTypes.ContainsKey(entry.Value.typeId))
			{
				cid.type = allCustomizationItemTypes[entry.Value.typeId];
				allCustomizationItemTypes[entry.Value.typeId].itemsWithThisType.Add(cid);
			}
			else
			{
				cid.type = null;
			}
			
			if(allCustomizationItemGroups.ContainsKey(entry.Value.groupId))
			{
				cid.group = allCustomizationItemGroups[entry.Value.groupId];
				allCustomizationItemGroups[entry.Value.groupId].itemsInThisGroup.Add(cid);
			}
			else
			{
				cid.group = null;
			}

			// A negative id, a self-reference or an unknown id leaves no default item.
			if(entry.Value.defaultItemId>=0 && entry.Value.defaultItemId != entry.Value.id && allCustomizationItems.ContainsKey(entry.Value.defaultItemId))
			{
				cid.defaultItem = allCustomizationItems[entry.Value.defaultItemId];
			}
			else
			{
				cid.defaultItem = null;
			}

			// The item tag is lowercased to match the asset-name keys; an item without a matching
			// asset keeps a null model and is treated as not loaded by the filters above.
			if(allModelsByTag.ContainsKey(entry.Value.tag.ToLower()))
			{
				cid.model = allModelsByTag[entry.Value.tag.ToLower()];

				if(cid.model.HasOfficialKit())
				{
					if(!allCustomizationItemsByOfficialKit.ContainsKey(cid.model.GetOfficialKitHash()))
					{
						allCustomizationItemsByOfficialKit[cid.model.GetOfficialKitHash()] = new List<CustomizationItemData>();
					}
					allCustomizationItemsByOfficialKit[cid.model.GetOfficialKitHash()].Add(cid);
				}
			}
			else
			{
				cid.model = null;
			}
		}
	}
	
	private void CrossReferenceItemTypes(Dictionary<int,CustomizationItemTypeJsonData> typesData)
	{
		foreach(KeyValuePair<int, CustomizationItemTypeJsonData> entry in typesData)
		{
			CustomizationItemType cit = allCustomizationItemTypes[entry.Key];
			
			if(entry.Value.neededItemsIds!=null)
			{
				for(int i=0;i<entry.Value.neededItemsIds.Length;i++)
				{
					if(allCustomizationItems.ContainsKey(entry.Value.neededItemsIds[i]))
					{
						// Unknown ids leave null slots at their position, so these arrays can
						// contain nulls.
						cit.neededItems[i] = allCustomizationItems[entry.Value.neededItemsIds[i]];
					}
					else
					{
						cit.neededItems[i] = null;
					}
				}
			}
			
			if(entry.Value.excludedItemsIds!=null)
			{
				for(int i=0;i<entry.Value.excludedItemsIds.Length;i++)
				{
					if(allCustomizationItems.ContainsKey(entry.Value.excludedItemsIds[i]))
					{
						cit.excludedItems[i] = allCustomizationItems[entry.Value.excludedItemsIds[i]];
					}
					else
					{
						cit.excludedItems[i] = null;
					}
				}
			}

			if(entry.Value.excludedTypesIds!=null)
			{
				for(int i=0;i<entry.Value.excludedTypesIds.Length;i++)
				{
					if(allCustomizationItemTypes.ContainsKey(entry.Value.excludedTypesIds[i]))
					{
						cit.excludedTypes[i] = allCustomizationItemTypes[entry.Value.excludedTypesIds[i]];
					}
					else
					{
						cit.excludedTypes[i] = null;
					}
				}
			}

			// A negative or unknown id leaves no fallback, which lowers this type's chance in the
			// simple random set.
			if(entry.Value.unequipFallback >= 0 && allCustomizationItems.ContainsKey(entry.Value.unequipFallback))
			{
				cit.unequipFallback = allCustomizationItems[entry.Value.unequipFallback];
			}
			else
			{
				cit.unequipFallback = null;
			}
		}
	}
	
	private void CrossReferenceItemGroups(Dictionary<int,CustomizationItemGroupJsonData> groupsData)
	{
		foreach(KeyValuePair<int, CustomizationItemGroupJsonData> entry in groupsData)
		{
			CustomizationItemGroup cig = allCustomizationItemGroups[entry.Key];
			
			// The JSON default id is nullable here; a missing or unknown id leaves no default.
			if(entry.Value.defaultItemId!=null && allCustomizationItems.ContainsKey(entry.Value.defaultItemId.Value))
			{
				cig.defaultItem = allCustomizationItems[entry.Value.defaultItemId.Value];
			}
			else
			{
				cig.defaultItem = null;
			}
		}
	}

	/// <summary>
	/// The tag is lowercased before lookup, so matching ignores case.
	/// </summary>
	public BallCustomizationModelSO getBallCustomizationModel(string tag)
	{
		if(allBallsByTag.ContainsKey(tag.ToLower()))
		{
			return allBallsByTag[tag.ToLower()];
		}

		return null;
	}

	public BallCustomizationModelSO getBallCustomizationModelFallBack(BallJsonData BallData)
	{
		BallCustomizationModelSO ballCustomziationModel = null;
		if(allBallsByTag.ContainsKey(BallData.Tag.ToLower()))
		{
			ballCustomziationModel = allBallsByTag[BallData.Tag.ToLower()];
		}
		
		if (ballCustomziationModel == null)
		{
			// 5000 is kept when the category matches none of the four checked below.
			int ballItemId = 5000;
			if (BallData.category == BallJsonData.BallCategory.common)
			{
				ballItemId = Manager<BallsManager>.Get().kFallbackCommonBallID;
			}
			if (BallData.category == BallJsonData.BallCategory.premium)
			{
				ballItemId = Manager<BallsManager>.Get().kFallbackPremiumBallID;
			}
			if (BallData.category == BallJsonData.BallCategory.vip)
			{
				ballItemId = Manager<BallsManager>.Get().kFallbackVipBallID;
			}
			if (BallData.category == BallJsonData.BallCategory.legendary)
			{
				ballItemId = Manager<BallsManager>.Get().kFallbackLegendBallID;
			}
			
			string tag = Manager<BallsManager>.Get().GetBallJsonData(ballItemId).Tag;
			// Indexed directly, so the fallback ball's tag must be present in allBallsByTag.
			ballCustomziationModel = allBallsByTag[tag.ToLower()];
		}
		
		return ballCustomziationModel;
	}
	
		#region Assetbundle Management

	/// <summary>
	/// Fixed priority of 0 reported to the downloads manager.
	/// </summary>
	public int  GetPriority()
	{
		return 0;
	}
	
	public void OnRequestReceived ()
	{
		
	}
	
	public void OnPackageDownloadStarted(string packageName)
	{
		
	}
	
	public void OnPackageDownloadEnded(string packageName, string error)
	{
		
	}
	
	public void OnPackageLoadFromCacheStarted(string packageName)
	{
		
	}
	
	public void OnPackageLoadFromCacheEnded (string packageName)
	{
		
	}

	public void OnPackageLoadInRAMStarted(string packageName)
	{
		
	}
	
	public void OnPackageLoadInRAMEnded (string packageName)
	{
		
	}
	
	/// <summary>
	/// Only records that a rebuild is due, whether or not new content arrived; the rebuild waits
	/// for OnUpdateContentAllowed.
	/// </summary>
	public void OnCurrentRequestsCompleted (bool newContentDownloaded)
	{
		ShouldUpdateContent = true;
	}

	public void OnUpdateContentAllowed ()
	{
		// The flag is cleared before rebuilding, so one completion leads to at most one
		// Initialize.
		if(ShouldUpdateContent)
		{
			ShouldUpdateContent = false;
			Initialize();
		}
	}
		#endregion
}
