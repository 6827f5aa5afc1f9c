/*
 * Drives a character's customization: it maps item model data to child GameObjects, switches those
 * objects on and off and swaps their materials as items are equipped or unequipped, and draws
 * decals and text onto render textures by blit rules. Initialize builds every lookup from the
 * manager's item list and must run before any other public call does work. Each change runs inside
 * a session: InitializeSession snapshots the equipped items and enabled rules, the equip or
 * unequip recursion edits the current lists, and FinalizeSession resolves needed, excluded and
 * alternative objects and fallbacks, then diffs current against snapshot to queue blits. Queued
 * blits run at once or a few per frame from Update.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using DALTETEC.Core;
using UnityEngine.Rendering;



//performance test
using System.Diagnostics;
using System.Linq;

/// <summary>
/// Component on the character root; every name lookup in Initialize searches this GameObject's
/// descendants, so the object names configured in the models must match children under it.
/// </summary>
[System.Serializable]
public class CharacterCustomizationHandler : MonoBehaviour
{
	/// <summary>
	/// Bit flags tested against each item's availableForCharacters; an item is mapped in Initialize
	/// and is equippable only when the bitwise AND is non-zero, so a zero value here rejects every
	/// item.
	/// </summary>
	public CharacterFilterFlag ThisCharacter;

    /// <summary>
    /// Receives the queued attachable meshes in Initialize; when it is null the queue is kept and
    /// nothing is attached.
    /// </summary>
    public JointParentSetter jointParentSetter;

    /// <summary>
    /// Renders the writeInstances strings into blit targets in BlitInstance; when null, text rules
    /// draw only their image part.
    /// </summary>
    public TextToTexture textToTextureUtility;

    /// <summary>
    /// Group names handed to the render texture generator; BlitInstance clamps a rule's group id
    /// into 0..Count-1, so id -1 uses entry 0 and id 7 with three entries uses entry 2. It must
    /// hold at least one entry before any render texture is created.
    /// </summary>
    public List<string> renderTextureGeneratorGroups;

    /// <summary>
    /// Blit rules whose ruleGroupId is listed here never enter the enabled list in EquipModel, so
    /// they never blit; a change here only affects later equips.
    /// </summary>
    public List<int> disabledRuleGroups;

    /// <summary>
    /// When true, Initialize ends with RandomEquip, before OnInitializationFinished is raised.
    /// </summary>
    public bool randomEquipAtStart = false;
    /// <summary>
    /// When false, SetEquippedItems and SetEquippedItemsAndWriteInstances draw every queued blit
    /// within the call instead of spreading the work across frames through Update.
    /// </summary>
    public bool allowDelayedBlitting = true;
    /// <summary>
    /// Gates EvaluateTempFallbacksForOfficialKits in FinalizeSession; CheckTypesFallbacks still
    /// uses whatever temp fallbacks already exist.
    /// </summary>
    public bool EnableTempFallbacks = true;

    public bool enableDebug = false;

    public Texture2D TextureToChange;
    public Texture2D[] PossibleTextures;

	//event handling
	public event System.EventHandler OnInitializationFinished;

	//other
	private bool initialized = false;
	/// <summary>
	/// Client version id resolved once in Initialize; IsEquippable compares each item's min and max
	/// client version against it when inTheory is false.
	/// </summary>
	private int clientVersion;
	/// <summary>
	/// Fetched in Awake and again in OnDestroy; every public method returns early while it is null.
	/// </summary>
	private CharacterCustomizationManager myManager;

	//useful maps
	private Dictionary <CharacterCustomizationModelSO, CharacterCustomizationModelInGame> modelDataToInGameReferences;
	/// <summary>
	/// Per blit rule, the GameObjects of its blitInstances in the same order, with null where a
	/// name was not found, so index j here pairs with blitInstances[j]; the value itself is null
	/// when the rule has no instances.
	/// </summary>
	private Dictionary<CharacterCustomizationModelSO.BlitRule, List<GameObject>> blitRuleToBlitInstancesGOs;
	/// <summary>
	/// Per position anchor rule, the GameObject its blitInstance targets; rules whose object was
	/// not found get no entry, so every lookup checks ContainsKey first.
	/// </summary>
	private Dictionary<CharacterCustomizationModelSO.PositionAnchorRule, GameObject> positionAnchorRuleToBlitInstanceGOs;

	//actual equipped items
	private List<int> equippedItems;
	/// <summary>
	/// Snapshot of equippedItems taken by InitializeSession; the FinalizeSession helpers compare
	/// against it to find what was unequipped and what was worn before an official kit.
	/// </summary>
	private List<int> lastEquippedItems;
	/// <summary>
	/// Per equipped item id, the objects it deactivated in the last CheckNeededAndExcludedGOs pass;
	/// the whole map is rebuilt on each pass.
	/// </summary>
	private Dictionary<int, List<GameObject>> equippedItemsExcludedObjects;
    /// <summary>
    /// Strings drawn by text blit rules, indexed by each rule's writeInstanceRef; it stays null
    /// until one of the setters runs.
    /// </summary>
    private List<string> writeInstances;
    /// <summary>
    /// Blit rules contributed by the currently equipped models, minus disabled rule groups;
    /// EquipModel keeps it free of duplicates.
    /// </summary>
    private List<CharacterCustomizationModelSO.BlitRule> currentlyEnabledBlitRules;
    /// <summary>
    /// Blit rules enabled when the session began; UpdateBlitsPreparation diffs it against
    /// currentlyEnabledBlitRules to find removed and added rules.
    /// </summary>
    private List<CharacterCustomizationModelSO.BlitRule> lastEnabledBlitRules;
    /// <summary>
    /// Rules whose targets had materials replaced or objects reactivated during the session;
    /// UpdateBlitsPreparation keeps the ones still enabled for redrawing, then clears this list.
    /// </summary>
    private List<CharacterCustomizationModelSO.BlitRule> possiblyClashingBlitRules;

    /// <summary>
    /// Anchor rules of equipped models; a blit rule with attachToPosition draws only onto anchors
    /// that are in this list.
    /// </summary>
    private List<CharacterCustomizationModelSO.PositionAnchorRule> currentlyEnabledPositionAnchorRules;
    /// <summary>
    /// Anchor rules enabled at session start; compared with the current list so that
    /// attachToPosition rules redraw when one of their anchors appears or vanishes.
    /// </summary>
    private List<CharacterCustomizationModelSO.PositionAnchorRule> lastEnabledPositionAnchorRules;
    /// <summary>
    /// All anchor rules of mapped models grouped by ruleTag, equipped or not; attachToPosition
    /// rules reach their anchors through positionAnchorRuleTag and then filter by the enabled list.
    /// </summary>
    private Dictionary<string, List<CharacterCustomizationModelSO.PositionAnchorRule>> positionAnchorRuleByRuleTag;

    /// <summary>
    /// Render textures created by BlitInstance, keyed by renderer, then material index, then
    /// texture property names; ApplyAppearances reads it to release those textures before replacing
    /// the material in that slot.
    /// </summary>
    private Dictionary<Renderer, Dictionary<int, List<string>>> instantiatedRenderTextures;

	/// <summary>
	/// Holds the lists copied by SaveTempState; reset in Awake and OnDestroy, and reused rather
	/// than reallocated by later saves.
	/// </summary>
	private SavedState tmpSavedState = null;

	//temporary fallbacks
	private Dictionary<CustomizationItemType, CustomizationItemData> tempFallbacks;

    //meshes to instantiate/attach to joint parents
    private List<AttachableMesh> meshesToAttach;

    //weather-affected materials
    private List<WeatherAffectedMaterialData> currentlyEquippedWeatherAffectdMaterials;

    private bool testBool = false;

    #region StressTest

    /// <summary>
    /// Handle of the running stress test; null means not running, which is how ToggleStressTest
    /// decides whether to start or stop.
    /// </summary>
    private Coroutine stressTest = null;
    private Coroutine badgeTest = null;

    /// <summary>
    /// Threshold for MATERIAL_INST: FinalizeSession requests an unload of unused assets once the
    /// counter exceeds it, so with 5 the sixth material replacement since the last reset triggers
    /// the request.
    /// </summary>
    public static readonly int MATERIAL_INST_MAX = 5;
    /// <summary>
    /// Static, so every handler in the scene increments and resets the same counter;
    /// ApplyAppearances adds one per replaced material.
    /// </summary>
    public static int MATERIAL_INST = 0;

    #endregion

    // Use this for initialization
    void Awake () 
	{
		// The manager fetched here is the one Initialize checks, so Awake must have run before
		// Initialize does any work.
		initialized = false;
		tmpSavedState = null;

		myManager = Manager<CharacterCustomizationManager>.Get();
		if(myManager != null)
			myManager.Subscribe(this);
	}
	

    // Update is called once per frame
    void Update()
    {
    	// Advances the blit queue in delayed mode each frame; with nothing queued the call returns
    	// without any cleanup.
    	UpdateBlits(true);
    }

	/// <summary>
	/// Fetches the manager again rather than using the cached field, so the unsubscribe goes to
	/// whatever instance exists at destroy time.
	/// </summary>
	void OnDestroy()
	{
		tmpSavedState = null;
		myManager = Manager<CharacterCustomizationManager>.Get();
		if(myManager != null)
			myManager.Unsubscribe(this);
	}


	/// <summary>
	/// Builds every lookup from the manager's full item list: only items available to ThisCharacter
	/// that have a model are mapped, each model once, and each configured name is resolved by a
	/// recursive child search. Calling it again replaces all maps and equipped lists with empty
	/// ones but keeps tempFallbacks and any queued meshes; the GameObjects themselves keep their
	/// current active state.
	/// </summary>
	public void Initialize()
    {
		if(myManager == null)
			return;

		// Set before the maps are built, so the RandomEquip call at the end passes the initialized
		// checks.
		initialized = true;
		clientVersion = ConfigurationManager.Instance.GetClientVersionId(ServerConnection.CLIENT_VERSION);

		modelDataToInGameReferences = new Dictionary<CharacterCustomizationModelSO, CharacterCustomizationModelInGame>();
		blitRuleToBlitInstancesGOs = new Dictionary<CharacterCustomizationModelSO.BlitRule, List<GameObject>>();
		positionAnchorRuleToBlitInstanceGOs = new Dictionary<CharacterCustomizationModelSO.PositionAnchorRule, GameObject>();
		equippedItems = new List<int>();
		lastEquippedItems = new List<int>();
		equippedItemsExcludedObjects = new Dictionary<int, List<GameObject>>();
        currentlyEnabledBlitRules = new List<CharacterCustomizationModelSO.BlitRule>();
        lastEnabledBlitRules = new List<CharacterCustomizationModelSO.BlitRule>();
        possiblyClashingBlitRules = new List<CharacterCustomizationModelSO.BlitRule>();
        currentlyEnabledPositionAnchorRules = new List<CharacterCustomizationModelSO.PositionAnchorRule>();
        lastEnabledPositionAnchorRules = new List<CharacterCustomizationModelSO.PositionAnchorRule>();
        positionAnchorRuleByRuleTag = new Dictionary<string, List<CharacterCustomizationModelSO.PositionAnchorRule>>();
        instantiatedRenderTextures = new Dictionary<Renderer, Dictionary<int, List<string>>>();

		// An existing dictionary is kept, so fallbacks given through SetTempFallbackDictionary
		// before Initialize survive it.
		if(tempFallbacks == null)
			tempFallbacks = new Dictionary<CustomizationItemType, CustomizationItemData>();

        if (meshesToAttach == null)
            meshesToAttach = new List<AttachableMesh>();

        //insert the meshes into the game world
        if (meshesToAttach.Count > 0 && jointParentSetter != null)
        {
            // Meshes queued by AddMeshesToAttach before this point are attached once and the queue
            // emptied; meshes queued later wait until Initialize runs again.
            jointParentSetter.InstantiateAndAttachChildren(meshesToAttach);

            //empty the list
            meshesToAttach.Clear();
        }

        currentlyEquippedWeatherAffectdMaterials = new List<WeatherAffectedMaterialData>();

        //build the dictionaries
        List<int> customizationIds = myManager.GetCustomizationItemIds ();
		for(int i = 0; i < customizationIds.Count; i++)
		{
			CustomizationItemData item = myManager.GetCustomizationItem(customizationIds[i]);

			// Items not meant for this character or lacking a model get no entry, so EquipModel
			// later returns false for them.
			if( ((item.availableForCharacters & ThisCharacter) == 0) || item.model == null)
				continue;

			// Several items may share one model; only the first of them builds its in-game
			// references.
			if(modelDataToInGameReferences.ContainsKey(item.model))
				continue;

			CharacterCustomizationModelInGame inGame = new CharacterCustomizationModelInGame();

			Transform foundChild;

            // An empty or unfound name leaves inGame.GO null; the equip code then skips activation
            // and appearances for the main object.
            if (!string.IsNullOrEmpty(item.model.GOName))
            {
                foundChild = GameUtils.FindChildRecursive(this.gameObject.transform, item.model.GOName);
                if (foundChild != null)
                    inGame.GO = foundChild.gameObject;
            }

			//alternative objects
			if(item.model.alternativeGOs != null && item.model.alternativeGOs.Count > 0)
			{
				inGame.alternativeGO = new List<CharacterCustomizationModelInGame.GameObjectsRelation>();

				for(int j = 0; j < item.model.alternativeGOs.Count; j++)
				{
					CharacterCustomizationModelInGame.GameObjectsRelation newAlternativeGO = new CharacterCustomizationModelInGame.GameObjectsRelation();

					// Single and Or both mean any-of; only And requires every condition object to
					// be active, as AlternativeObjectConditionVerified evaluates it.
					newAlternativeGO.conditionsAreInOR = (item.model.alternativeGOs[j].conditionRelation == CharacterCustomizationModelSO.GameObjectsRelation.ConditionRelation.Or) || (item.model.alternativeGOs[j].conditionRelation == CharacterCustomizationModelSO.GameObjectsRelation.ConditionRelation.Single);

					newAlternativeGO.conditions = new List<GameObject>();
					// Single reads conditionName, the other relations read conditionNames; unfound
					// names are dropped rather than stored as null, so an And relation is judged
					// on the found objects only.
					if(item.model.alternativeGOs[j].conditionRelation == CharacterCustomizationModelSO.GameObjectsRelation.ConditionRelation.Single)
					{
						foundChild = GameUtils.FindChildRecursive(this.gameObject.transform, item.model.alternativeGOs[j].conditionName);
						if(foundChild != null) newAlternativeGO.conditions.Add(foundChild.gameObject);
					} else	//And or OR
					{
						for(int k = 0; k < item.model.alternativeGOs[j].conditionNames.Count; k++)
						{
							foundChild = GameUtils.FindChildRecursive(this.gameObject.transform, item.model.alternativeGOs[j].conditionNames[k]);
							if(foundChild != null) newAlternativeGO.conditions.Add(foundChild.gameObject);
						}
					}

					if(!string.IsNullOrEmpty(item.model.alternativeGOs[j].GOName))
					{
						foundChild = GameUtils.FindChildRecursive(this.gameObject.transform, item.model.alternativeGOs[j].GOName);
						if(foundChild != null) newAlternativeGO.GO = foundChild.gameObject;
					}

					inGame.alternativeGO.Add(newAlternativeGO);
				}
			}

			//related models
			if(item.model.RelatedModelSpecsList != null && item.model.RelatedModelSpecsList.Count > 0)
			{
				// Unfound names are stored as null so relatedGOs[i] stays aligned with
				// RelatedModelSpecsList[i], which EquipModel indexes in parallel.
				inGame.relatedGOs = new List<GameObject>();

				for(int j = 0; j < item.model.RelatedModelSpecsList.Count; j++)
				{
					foundChild = GameUtils.FindChildRecursive(this.gameObject.transform, item.model.RelatedModelSpecsList[j].RelatedGOName);
					if(foundChild != null)
						inGame.relatedGOs.Add(foundChild.gameObject);
					else
						inGame.relatedGOs.Add(null);
				}
			}

			//needed objects
			if(item.model.neededObjects != null && item.model.neededObjects.Count > 0)
			{
				// One inner list per alternative, each aligned with that alternative's GONames and
				// holding null for unfound names; CheckNeededAndExcludedGOs picks an alternative
				// by index, so the outer count must match even when GONames is null.
				inGame.neededGOs = new List<List<GameObject>>();

				for(int i1 = 0; i1 < item.model.neededObjects.Count; i1++)
				{
					inGame.neededGOs.Add(new List<GameObject>());

					if(item.model.neededObjects[i1].GONames != null)
					for(int j = 0; j < item.model.neededObjects[i1].GONames.Count; j++)
					{
						foundChild = GameUtils.FindChildRecursive(this.gameObject.transform, item.model.neededObjects[i1].GONames[j]);
						if(foundChild != null)
							inGame.neededGOs[i1].Add(foundChild.gameObject);
						else
							inGame.neededGOs[i1].Add(null);
					}
				}
			}

			//excluded objects
			if(item.model.excludedObjects != null && item.model.excludedObjects.Count > 0)
			{
				// Same layout as neededGOs: one aligned inner list per excludedObjects
				// alternative, read by index in CheckNeededAndExcludedGOs.
				inGame.excludedGOs = new List<List<GameObject>>();

				for(int i1 = 0; i1 < item.model.excludedObjects.Count; i1++)
				{
					inGame.excludedGOs.Add(new List<GameObject>());

					if(item.model.excludedObjects[i1].GONames != null)
					for(int j = 0; j < item.model.excludedObjects[i1].GONames.Count; j++)
					{
						foundChild = GameUtils.FindChildRecursive(this.gameObject.transform, item.model.excludedObjects[i1].GONames[j]);
						if(foundChild != null)
							inGame.excludedGOs[i1].Add(foundChild.gameObject);
						else
							inGame.excludedGOs[i1].Add(null);
					}
				}
			}

			//object that needs material copying for blits
			if(item.model.runtimeMaterialSharingGOs != null && item.model.runtimeMaterialSharingGOs.Count > 0)
			{
				// Kept aligned with the names, with null for unfound ones; read by
				// CheckRuntimeMaterialSharingObjects once the blit queue empties.
				inGame.runtimeMaterialSharingGOs = new List<GameObject>();

				for(int i1 = 0; i1 < item.model.runtimeMaterialSharingGOs.Count; i1++)
				{
					foundChild = GameUtils.FindChildRecursive(this.gameObject.transform, item.model.runtimeMaterialSharingGOs[i1]);
					if(foundChild != null)
						inGame.runtimeMaterialSharingGOs.Add(foundChild.gameObject);
					else
						inGame.runtimeMaterialSharingGOs.Add(null);
				}
			}

			//blit rules
			if(item.model.BlitRulesList != null && item.model.BlitRulesList.Count > 0)
			{
				for(int i1 = 0; i1 < item.model.BlitRulesList.Count; i1++)
				{
					CharacterCustomizationModelSO.BlitRule brule = item.model.BlitRulesList[i1];

					List<GameObject> newList;
					// A rule without instances maps to null, which every blit loop skips.
					if(brule.blitInstances != null && brule.blitInstances.Count > 0)
					{
						newList = new List<GameObject>();

						for(int j = 0; j < brule.blitInstances.Count; j++)
						{
							foundChild = GameUtils.FindChildRecursive(this.gameObject.transform, brule.blitInstances[j].goName);
							if(foundChild != null)
								newList.Add(foundChild.gameObject);
							else
								newList.Add(null);
						}
					} else
						newList = null;

					// Dictionary.Add rejects a key already present, so one blit rule object may
					// belong to only one mapped model.
					blitRuleToBlitInstancesGOs.Add(brule, newList);
				}
			}

            //position anchors
            if (item.model.PositionAnchorRulesList != null && item.model.PositionAnchorRulesList.Count > 0)
            {
                for (int i1 = 0; i1 < item.model.PositionAnchorRulesList.Count; i1++)
                {
                    CharacterCustomizationModelSO.PositionAnchorRule pRule = item.model.PositionAnchorRulesList[i1];

                    // Rules per tag accumulate across all mapped models, so one tag can name
                    // anchors on several models; which of them receive blits depends on
                    // currentlyEnabledPositionAnchorRules at blit time.
                    if (!positionAnchorRuleByRuleTag.ContainsKey(pRule.ruleTag))
                        positionAnchorRuleByRuleTag.Add(pRule.ruleTag, new List<CharacterCustomizationModelSO.PositionAnchorRule>());

                    positionAnchorRuleByRuleTag[pRule.ruleTag].Add(pRule);

                    //get instance refs
                    if (pRule.blitInstance != null)
                    {
                        foundChild = GameUtils.FindChildRecursive(this.gameObject.transform, pRule.blitInstance.goName);
                        if (foundChild != null)
                        {
                            GameObject newGO = foundChild.gameObject;
                            // Also uses Add, so the same anchor rule object cannot appear in two
                            // mapped models.
                            positionAnchorRuleToBlitInstanceGOs.Add(pRule, newGO);
                        }
                    }
                }
                
            }

            // Added last, so a model only counts as mapped after all of its references were
            // resolved.
            modelDataToInGameReferences.Add(item.model, inGame);
		}

		if(randomEquipAtStart)
			RandomEquip();

		//successful initialization
		if(OnInitializationFinished != null)
			OnInitializationFinished(this, null);
	}
	
    /// <summary>
    /// Does nothing before Initialize; EquipInternal opens and closes a session itself because it
    /// is reached with no recursion list and not as an internal loop.
    /// </summary>
    public bool Equip(CustomizationItemData customizationItem)
    {
		if( (!initialized) || (myManager == null) )
			return false;

		//NOTE : no session is created with this, only the base function does it (EquipInternal)

		return EquipInternal(customizationItem); 
	}


	/// <summary>
	/// The id is resolved through the manager first; an unknown id returns false without touching
	/// any state.
	/// </summary>
	public bool Equip(int customizationItemId)
 	{
        if (customizationItemId == 647)
        {
            testBool = true;
        }

		if( (!initialized) || (myManager == null) )
			return false;

		CustomizationItemData item = myManager.GetCustomizationItem(customizationItemId);
		if(item == null)
			return false;

		//NOTE : no session is created with this, only the base function does it (EquipInternal)

		return EquipInternal(item); 
 	}

 	/// <summary>
 	/// Returns -1 when not ready or given null, otherwise the number of ids that equipped; each id
 	/// runs its own session, so a list of n ids finalizes and queues blits n times, unlike
 	/// SetEquippedItems, which uses one session.
 	/// </summary>
 	public int EquipList(List<int> ids)
 	{
		if( (!initialized) || (myManager == null) || (ids == null) )
			return -1;

		//NOTE : no session is created with this, only the base function does it (EquipInternal)

		int successfulEquipements = 0;
		for(int i = 0; i < ids.Count; i++)
		{
			if(Equip(ids[i]))
				successfulEquipements++;
		}

		return successfulEquipements;
 	}

 	/// <summary>
 	/// Also returns true when the item was not equipped; UnequipInternal decides the false cases.
 	/// </summary>
 	public bool Unequip(CustomizationItemData customizationItem)
    {
		if( (!initialized) || (myManager == null) )
			return false;

		return UnequipInternal(customizationItem); 	//NOTE : no session is created with this, only the base function does it (EquipInternal)
	}

	public bool Unequip(int customizationItemId)
	{
		if( (!initialized) || (myManager == null) )
			return false;

		CustomizationItemData item = myManager.GetCustomizationItem(customizationItemId);
		if(item == null)
			return false;

		return UnequipInternal(item); 	//NOTE : no session is created with this, only the base function does it (EquipInternal)
	}

	public bool IsEquippable (int customizationItemId, bool inTheory)
	{
    	if( (!initialized) || (myManager == null) )
			return false;

    	CustomizationItemData item = myManager.GetCustomizationItem(customizationItemId);
		if(item == null)
			return false;

		return IsEquippable(item, inTheory);
	}

    /// <summary>
    /// With inTheory true only the model, the character flags and the official kit clause are
    /// checked; false also requires minClientVersion &lt;= clientVersion, a maxClientVersion at or
    /// above it or &lt;= 0 for no upper bound, and a mapped model. With clientVersion 300: min 200
    /// and max 0 passes, min 200 and max 250 fails.
    /// </summary>
    public bool IsEquippable(CustomizationItemData customizationItem, bool inTheory)
    {
    	if( (!initialized) || (myManager == null) )
			return false;

		// The kit clause reduces to: the model is not flagged unavailableIfOfficialKitEquipped, or
		// no equipped item belongs to an official kit.
		return (customizationItem != null) && (customizationItem.model != null) && 
				((customizationItem.availableForCharacters & ThisCharacter) != 0) && 
				(!customizationItem.model.unavailableIfOfficialKitEquipped || (customizationItem.model.unavailableIfOfficialKitEquipped && !IsAnyOfficialKitEquipped())) &&
	   			(inTheory || (customizationItem.minClientVersion <= clientVersion && (customizationItem.maxClientVersion >= clientVersion || customizationItem.maxClientVersion <= 0) && modelDataToInGameReferences.ContainsKey(customizationItem.model)) );
    }

    public bool IsEquipped(int customizationItemId)
    {
    	if( (!initialized) || (myManager == null) )
			return false;

		return equippedItems.Contains(customizationItemId);
    }

    /// <summary>
    /// Resolves the item by model name through the manager, then checks its id; an unknown name
    /// counts as not equipped.
    /// </summary>
    public bool IsEquipped(string customizationItemModelName)
    {
    	if( (!initialized) || (myManager == null) )
			return false;

		CustomizationItemData item = myManager.GetCustomizationItem(customizationItemModelName);
		if(item == null)
			return false;
		else
			return equippedItems.Contains(item.id);
    }

    /// <summary>
    /// True when any item listed under the type is equipped; an unknown type or a type without an
    /// item list counts as not equipped.
    /// </summary>
    public bool IsTypeEquipped(int customizationItemTypeId)
    {
    	if( (!initialized) || (myManager == null) )
			return false;

		CustomizationItemType type = myManager.GetCustomizationItemType(customizationItemTypeId);
		if(type == null || type.itemsWithThisType == null)
			return false;

		for(int i = 0; i < type.itemsWithThisType.Count; i++)
			if(equippedItems.Contains(type.itemsWithThisType[i].id))
				return true;

		return false;
    }

    public bool IsTypeEquipped(string customizationItemTypeName)
    {
    	if( (!initialized) || (myManager == null) )
			return false;

		CustomizationItemType type = myManager.GetCustomizationItemType(customizationItemTypeName);
		if(type == null || type.itemsWithThisType == null)
			return false;

		for(int i = 0; i < type.itemsWithThisType.Count; i++)
			if(equippedItems.Contains(type.itemsWithThisType[i].id))
				return true;

		return false;
    }

    /// <summary>
    /// Requires a non-null item; the internal callers reach it only after IsEquippable has
    /// confirmed one.
    /// </summary>
    public bool IsEquipped(CustomizationItemData customizationItem)
    {
    	if( (!initialized) || (myManager == null) )
			return false;

		return equippedItems.Contains(customizationItem.id);
    }

    /// <summary>
    /// Reads each equipped item's model directly; items enter equippedItems only after IsEquippable
    /// required a model.
    /// </summary>
    public bool IsAnyOfficialKitEquipped()
	{
    	if( (!initialized) || (myManager == null) )
			return false;

		for(int i = 0; i < equippedItems.Count; i++)
			if(myManager.GetCustomizationItem(equippedItems[i]).model.HasOfficialKit())
				return true;

		return false;
	}

	/// <summary>
	/// Returns an empty list, not null, before Initialize.
	/// </summary>
	public List<int> GetOfficialKitEquippedItems()
	{
    	List<int> ids = new List<int>();
    	if( (!initialized) || (myManager == null) )
			return ids;

		for(int i = 0; i < equippedItems.Count; i++)
			if(myManager.GetCustomizationItem(equippedItems[i]).model.HasOfficialKit())
				ids.Add(equippedItems[i]);

		return ids;
	}

    /// <summary>
    /// Unequips index 0 over and over, relying on each successful UnequipInternal to remove that
    /// id. With createSession false the caller's open session absorbs the changes and forceEmpty
    /// has no effect; with a session, forceEmpty true finalizes without type fallbacks, so types
    /// with an unequipFallback stay empty.
    /// </summary>
    public void UnequipAll(bool createSession = true, bool forceEmpty = false)
    {
    	if( (!initialized) || (myManager == null) || equippedItems == null || equippedItems.Count == 0)
			return;

		if(createSession)
			InitializeSession();

		while(equippedItems.Count > 0)
			UnequipInternal(myManager.GetCustomizationItem(equippedItems[0]), true);

		if(createSession)
			FinalizeSession(!forceEmpty, false);
    }

    //to use with extreme caution!
    //this is to be called when we activate all the equipped objects during a single frame (like when we change character models)
    private void ForceCleanupAllItems()
    {
    	// Deactivates the main and alternative objects of every mapped model, equipped or not,
    	// without touching equippedItems or the enabled rules; needed, excluded and related
    	// objects keep their state. Callers pair it with UnequipAll and re-equip right after.
    	if( (!initialized) || (myManager == null) )
			return;

    	List<int> customizationIds = myManager.GetCustomizationItemIds();
    	for(int i = 0; i < customizationIds.Count; i++)
    	{
    		CustomizationItemData item = myManager.GetCustomizationItem(customizationIds[i]);

			if(item != null && item.model != null && modelDataToInGameReferences.ContainsKey(item.model))
				ForceCleanupItem(modelDataToInGameReferences[item.model]);
    	}
    }

    private void ForceCleanupItem(CharacterCustomizationModelInGame modelInGame)
    {
    	if(modelInGame.GO != null && modelInGame.GO.activeSelf)
    		modelInGame.GO.SetActive(false);

		if(modelInGame.alternativeGO != null)
			for(int i = 0; i < modelInGame.alternativeGO.Count; i++)
				if(modelInGame.alternativeGO[i].GO != null && modelInGame.alternativeGO[i].GO.activeSelf)
					modelInGame.alternativeGO[i].GO.SetActive(false);
    }

	/// <summary>
	/// Asks the manager for a random id set, by bot level when one is given, then replaces the
	/// whole outfit through SetEquippedItems.
	/// </summary>
	public void RandomEquip(int? botLevel = null)
    {
    	if( (!initialized) || (myManager == null) )
			return;

		List<int> randomEquipment;
		if(botLevel == null)
			randomEquipment = myManager.GenerateRandomEquipmentSet(this.ThisCharacter);
		else
			randomEquipment = myManager.GenerateRandomEquipmentSet(this.ThisCharacter, (int)botLevel);

		SetEquippedItems(randomEquipment);
    }

    /// <summary>
    /// Copies the ids and strings rather than keeping references, so later equips do not alter the
    /// saved state; when writeInstances is still null an empty list is saved.
    /// </summary>
    public void SaveTempState()
	{
    	if( (!initialized) || (myManager == null) )
			return;

		if(tmpSavedState == null)
		{
			tmpSavedState = new SavedState();
			tmpSavedState.equippedItems = new List<int>();
			tmpSavedState.writeInstances = new List<string>();
		} else
		{
			tmpSavedState.equippedItems.Clear();
			tmpSavedState.writeInstances.Clear();
		}

		for(int i = 0; i < equippedItems.Count; i++)
			tmpSavedState.equippedItems.Add(equippedItems[i]);
		
		if(writeInstances != null)
		for(int i = 0; i < writeInstances.Count; i++)
			tmpSavedState.writeInstances.Add(writeInstances[i]);
	}

	/// <summary>
	/// SaveTempState always creates both lists, so the combined setter is the normal path and
	/// rebuilds outfit and text in one session.
	/// </summary>
	public void RestoreSavedTempState()
	{
	   	if( (!initialized) || (myManager == null) )
			return;

		if( (tmpSavedState != null) && (tmpSavedState.equippedItems != null) )
		{
			if( (tmpSavedState.equippedItems != null) && (tmpSavedState.writeInstances != null) )
				SetEquippedItemsAndWriteInstances(tmpSavedState.equippedItems, tmpSavedState.writeInstances);
			else
			{
				if(tmpSavedState.equippedItems != null) SetEquippedItems(tmpSavedState.equippedItems);
				if(tmpSavedState.writeInstances != null) SetWriteInstances(tmpSavedState.writeInstances);
			}
		}
	}

	public void ToggleStressTest()
	{
		if(stressTest == null)
		{
			stressTest = StartCoroutine(StressTestCoroutine());
		} else
		{
			StopCoroutine(stressTest);
			stressTest = null;
		}
	}

	public void StopStressTest()
	{
		if(stressTest != null)
		{
			StopCoroutine(stressTest);
			stressTest = null;
		}
	}

	public void TestBadge()
	{
		if(badgeTest == null)
		{
			badgeTest = StartCoroutine(BadgeTestCoroutine());
		} else
		{
			StopCoroutine(badgeTest);
			badgeTest = null;
		}
	}

	/// <summary>
	/// Every 0.35 s the same item id is unequipped, then equipped again 0.1 s later; each public
	/// call runs its own session, so each cycle finalizes and queues blits twice. Runs until
	/// TestBadge is called again.
	/// </summary>
	public IEnumerator BadgeTestCoroutine()
	{
		while(true)
		{
			Unequip(647);
			yield return new WaitForSeconds(0.1f);
			Equip(647);
			yield return new WaitForSeconds(0.25f);
		}
	}

	/// <summary>
	/// Re-randomizes the outfit every 0.25 s and raises the bot level by one every 10 rounds: level
	/// 25 for the first ten calls, 26 after about 2.5 s, with no upper limit.
	/// </summary>
	public IEnumerator StressTestCoroutine()
	{
		int lv = 25;
		int lvChange = 0;

		while(true)
		{
			lvChange++;
			RandomEquip(lv);

			if(lvChange >= 10)
			{
				lv++;
				lvChange = 0;
			}

			yield return new WaitForSeconds(0.25f);
		}
	}

	/*
	RETURN : the number of equipped items in total
	*/
	public int SetEquippedItems(List<int> equippedItems)
	{
    	// Replaces the whole outfit in one session: unequip everything without fallbacks,
    	// deactivate every mapped model object, equip each id as an internal loop so no nested
    	// session finalizes, then finalize once. Returns -1 before Initialize, 0 for null,
    	// otherwise the number of ids whose EquipInternal returned true; unknown ids are skipped.
    	// Blits run at once only when allowDelayedBlitting is false.
    	if( (!initialized) || (myManager == null) )
			return -1;

    	int successfulEquippements = 0;

    	if(equippedItems == null)
			return successfulEquippements;

		//create a session here, as we will unequip/equip, then end the session (which will do a single blit update instead of recompiling after every item event)

		InitializeSession();

		//unequip all to ensure everything is clean
		UnequipAll(false, true);			//don't create a session, we are already in it

		//force unequip everything : TO BE USED WITH EXTREME CAUTION!
		ForceCleanupAllItems();

		//equip the wanted items
		for(int i = 0; i < equippedItems.Count; i++)
		{
			CustomizationItemData item = myManager.GetCustomizationItem(equippedItems[i]);
			if(item == null)
				continue;

			if(EquipInternal(item, null, true))
				successfulEquippements++;
		}

		FinalizeSession(true, true, !allowDelayedBlitting);

		return successfulEquippements;
	}

	/// <summary>
	/// Replaces the text strings without touching items: the rule snapshots are taken from the
	/// current lists so no rule counts as added or removed, then every index is marked changed so
	/// each enabled writeText rule redraws at once. With three strings, indexes 0, 1 and 2 are
	/// passed. A null list throws in AddRange.
	/// </summary>
	public void SetWriteInstances(List<string> values)
	{
    	if( (!initialized) || (myManager == null) )
			return;

		if(this.writeInstances != null)
			this.writeInstances.Clear();
		else
			this.writeInstances = new List<string>();

		this.writeInstances.AddRange(values);

        // Needed because no InitializeSession runs here; a stale snapshot would make unrelated
        // rules look added or removed.
        SaveEnabledBlitRules();
        SaveEnabledPositionAnchorRules();

        List<int> values2 = new List<int>();
        for(int i = 0; i < this.writeInstances.Count; i++)
        	values2.Add(i);
        
        UpdateBlitsPreparation(values2, true);
	}

	/// <summary>
	/// Same flow as SetEquippedItems, except that the strings are replaced before FinalizeSession
	/// and changedWriteInstancesBefore is set, so text rules redraw in the same single pass as the
	/// item changes.
	/// </summary>
	public int SetEquippedItemsAndWriteInstances(List<int> equippedItems, List<string> writeInstances)
	{
    	if( (!initialized) || (myManager == null) )
			return -1;

    	int successfulEquippements = 0;

    	if(equippedItems == null)
			return successfulEquippements;

		//create a session here, as we will unequip/equip, then end the session (which will do a single blit update instead of recompiling after every item event)

		InitializeSession();

		//unequip all to ensure everything is clean
		UnequipAll(false, true);			//don't create a session, we are already in it

		//force unequip everything : TO BE USED WITH EXTREME CAUTION!
		ForceCleanupAllItems();

		//equip the wanted items
		for(int i = 0; i < equippedItems.Count; i++)
		{
			CustomizationItemData item = myManager.GetCustomizationItem(equippedItems[i]);
			if(item == null)
				continue;

			if(EquipInternal(item, null, true))
				successfulEquippements++;
		}

		//set the write instances without blitting here yet
		if(this.writeInstances != null)
			this.writeInstances.Clear();
		else
			this.writeInstances = new List<string>();

		// The parameter shadows the field, so the field is addressed through this; a null
		// parameter throws in AddRange.
		this.writeInstances.AddRange(writeInstances);

		FinalizeSession(true, true, !allowDelayedBlitting, true);

		return successfulEquippements;
	}

	/// <summary>
	/// Returns the live internal list, not a copy; editing it skips sessions and the object
	/// switching that keeps the character in step.
	/// </summary>
	public List<int> GetEquippedItems()
	{
		if( (!initialized) || (myManager == null) )
			return null;

		return equippedItems;
	}

	/// <summary>
	/// Pairs are a type id then an item id; pairs with an unknown id are skipped and a later pair
	/// for the same type overwrites an earlier one. It works before Initialize, which keeps this
	/// dictionary. A null or empty list leaves the existing entries.
	/// </summary>
	public void SetTempFallbackDictionary(List<Tuple<int, int>> fallbacks)
	{
		if( (fallbacks == null) || (fallbacks.Count == 0) || (myManager == null) )
			return;

		if(tempFallbacks == null)
			tempFallbacks = new Dictionary<CustomizationItemType, CustomizationItemData>();
		else
			tempFallbacks.Clear();

		for(int i = 0; i < fallbacks.Count; i++)
		{
			CustomizationItemType type = myManager.GetCustomizationItemType(fallbacks[i].First);
			CustomizationItemData item = myManager.GetCustomizationItem(fallbacks[i].Second);

			if(type != null && item != null)
				tempFallbacks[type] = item;
		}
	}

	/// <summary>
	/// Inverse of SetTempFallbackDictionary; tempFallbacks must already exist, so call it after
	/// Initialize or after a non-empty SetTempFallbackDictionary.
	/// </summary>
	public List<Tuple<int, int>> GetTempFallbackDictionary()
	{
		List<Tuple<int, int>> fallbacks = new List<Tuple<int, int>>();

		foreach(var entry in tempFallbacks)
			fallbacks.Add(new Tuple<int, int>(entry.Key.id, entry.Value.id));

		return fallbacks;
	}

    public List<string> GetWritingInstances()
    {
    	if( (!initialized) || (myManager == null) )
			return null;

		return writeInstances;
    }

    /// <summary>
    /// Only queues the meshes; Initialize is what attaches them.
    /// </summary>
    public void AddMeshesToAttach(List<AttachableMesh> newAttachableMeshes)
    {
        if (meshesToAttach == null)
            meshesToAttach = new List<AttachableMesh>();

        meshesToAttach.AddRange(newAttachableMeshes);
    }

    /// <summary>
    /// Core of every equip. The first call of a chain gets a null recursionIds, creates the list
    /// and, unless isInternalLoop, opens a session; nested calls share the list, which stops cycles
    /// and defers finalizing until the root removes its own id. officialKitRecursionHash stays -1
    /// until the first official kit item in the chain sets it, so kit siblings equipped beneath
    /// skip the kit block.
    /// </summary>
    private bool EquipInternal(CustomizationItemData item, List<int> recursionIds = null, bool isInternalLoop = false, int officialKitRecursionHash = -1)
    {
    	if(!IsEquippable(item, true))
			return false;

		// Already equipped returns false before any fallback swap, so equipping a worn item
		// changes nothing.
		if(IsEquipped(item))
            return false;

        //compatibility with older version than 1.2.8, 313.62 : automatic fallback to base or the item's type base if the item is unavailable (due to the client version filter)
        if(!IsEquippable(item, false))
        {
        	// An item filtered out for this client version is replaced by its own default item,
        	// else by its group's default; with neither the equip fails. The replacement then runs
        	// the remaining steps under its own id.
        	CustomizationItemData fallback = null;
        	if(item.defaultItem != null)
        		fallback = item.defaultItem;
        	else if(item.group != null && item.group.defaultItem != null)
        		fallback = item.group.defaultItem;

        	if(fallback == null)
        		return false;

        	item = fallback;
        }

        if(recursionIds == null)
        {
            recursionIds = new List<int>(); //initialize starting details

            //create a session here, as there is potential unequipping involved whereas the user is supposed to use the same method
            //as when he equips a regular item (ie he didn't necessary know there will be some unequipping involved). 
            //Only the original entryway (base function call) can be the one to start/finish a session, to avoid multiple recompiling in the post-processing phase.
            if(!isInternalLoop)
            	InitializeSession();
        } else if(recursionIds.Contains(item.id))
			return false; //stop on recursion

		// The id stays in the list while dependencies and kit siblings are equipped, so an item
		// that needs itself, directly or through a cycle, returns false at the Contains check
		// instead of recursing without end.
		recursionIds.Add(item.id);

        //exclude items with conflicting types (and their dependencies too, as long as they are not required for other objects)
        if(item.type != null)
        {
            // Exclusive and Single types allow one item at a time, so every item of the type is
            // unequipped first, as internal loops inside the current session.
            if((item.type.comboCriteria == CustomizationItemTypeComboCriteria.Exclusive) || (item.type.comboCriteria == CustomizationItemTypeComboCriteria.Single) )
			{
				for(int i = 0; i < item.type.itemsWithThisType.Count; i++)
					UnequipInternal(item.type.itemsWithThisType[i], true);
			}

			if(item.type.excludedTypes != null)
			{
				for(int i = 0; i < item.type.excludedTypes.Length; i++)
				{
					for(int j = 0; j < item.type.excludedTypes[i].itemsWithThisType.Count; j++)
						UnequipInternal(item.type.excludedTypes[i].itemsWithThisType[j], true);
				}
			}

			if(item.type.excludedItems != null)
			{
				for(int i = 0; i < item.type.excludedItems.Length; i++)
					UnequipInternal(item.type.excludedItems[i], true);
			}

			//unequip items that were mandated to be unequipped if this one was equipped manually
            if (!isInternalLoop && item.model.unequipWhenManuallyEquipped != null)
            {
                // Applies only to direct equips; equips made by fallbacks, kit siblings or
                // SetEquippedItems pass isInternalLoop and skip this list.
                for (int i = 0; i < item.model.unequipWhenManuallyEquipped.Count; i++)
                {
					CustomizationItemData itemAux = myManager.GetCustomizationItem(item.model.unequipWhenManuallyEquipped[i]);
					if(itemAux != null)
                    	UnequipInternal(itemAux, true);
                }
            }

			//needed object(s) types for this one to be equipped
			if(item.type.neededItems != null)
			{
				// Needed items are equipped with isInternalLoop false but with the shared
				// recursion list, so they neither open a session nor finalize, because the list
				// still holds this item's id; their own type exclusions can unequip further items.
				for(int i = 0; i < item.type.neededItems.Length; i++)
				{
					if(!equippedItems.Contains(item.type.neededItems[i].id) )
						EquipInternal(item.type.neededItems[i], recursionIds, false, officialKitRecursionHash);
				}
			}
        }

        //official kit : unequip conflicting
        if(officialKitRecursionHash == -1 && item.model.HasOfficialKit())
        {
        	//reccurent check : we are the first in the currently equipping recursion, so we params/clean up the state 

        	officialKitRecursionHash = item.model.GetOfficialKitHash();

			//remove other conflicting official kits
			List<CustomizationItemData> conflictingOfficialKit = new List<CustomizationItemData>();

        	//remove the items from other official kits
        	for(int i = 0; i < equippedItems.Count; i++)
        	{
        		// Conflicts are collected before any unequip, since UnequipInternal removes from
        		// equippedItems and would shift this loop's indexes. An item conflicts when it
        		// belongs to a different official kit, or is flagged unavailable while a kit is
        		// worn.
        		CustomizationItemData itemAux = myManager.GetCustomizationItem(equippedItems[i]);
        		if( (itemAux.model.HasOfficialKit() && !itemAux.model.IsOfOfficialKit(officialKitRecursionHash)) || (itemAux.model.unavailableIfOfficialKitEquipped) )
        			conflictingOfficialKit.Add(itemAux);
        	}

        	for(int i = 0; i < conflictingOfficialKit.Count; i++)
        	{
        		UnequipInternal(conflictingOfficialKit[i], true);
            }

            // Every other item of the same kit is equipped as an internal loop carrying the kit
            // hash, so those calls skip this block and open no session; the shared recursion list
            // also keeps a kit item from re-entering itself.
            List<CustomizationItemData> officialKitOtherItems = myManager.GetCustomizationItemsOfOfficialKit(officialKitRecursionHash);
			if(officialKitOtherItems != null)
			{
				//equip other items in the kit
	            for(int i = 0; i < officialKitOtherItems.Count; i++)
				{
					if (officialKitOtherItems[i] != item)
						EquipInternal(officialKitOtherItems[i], recursionIds, true, officialKitRecursionHash);
				}
			}
        }

        // Removed before EquipModel so that, for the root call, the list is empty and the check
        // below finalizes; nested calls still see their parent's id.
        recursionIds.Remove(item.id);

        //do the modelour modification
		bool success = EquipModel(item.model);

		// The id is recorded only when the model was mapped and switched on; when EquipModel
		// fails, the unequips made above stay in effect and the call returns false without calling
		// FinalizeSession.
		if(success)
		{
        	equippedItems.Add(item.id);

	        // Only the root of a chain not started as an internal loop finalizes, and it does so
	        // with immediate blits.
	        if(recursionIds.Count == 0 && !isInternalLoop) //end of root base set, post finalization phase
				FinalizeSession(true, true, true);

	        return true;
		}

        return false;
    }

    /// <summary>
    /// Activates the main object, applies appearances to its renderer or its first child renderer,
    /// and merges the model's blit and anchor rules into the enabled lists; related objects only
    /// receive appearances, their active state is left alone. Returns false only when the model has
    /// no in-game entry.
    /// </summary>
    private bool EquipModel(CharacterCustomizationModelSO modelSO)
    {
        //return false if not in the dictionary (mistake in the setup or deliberate)
        if (!modelDataToInGameReferences.ContainsKey(modelSO))
			return false;

        CharacterCustomizationModelInGame modelInGame = modelDataToInGameReferences[modelSO];

        //enable item game objects with their material modifications
        if(modelInGame.GO != null)
		{
			modelInGame.GO.SetActive(true);
			if(modelSO.AppearancesList != null && modelSO.AppearancesList.Count > 0)
			{
				Renderer rend = modelInGame.GO.GetComponent<Renderer>();
				if(rend == null)
					rend = modelInGame.GO.GetComponentInChildren<Renderer>();

				List<int> modifiedMaterials = ApplyAppearances(rend, modelSO.AppearancesList, modelSO);
				// The appearances may have replaced materials that earlier blits drew on, so rules
				// targeting those material indexes on this object are flagged for redrawing.
				CheckBlitClashesWithModifiedMaterials(modelSO.GOName, modifiedMaterials);
			}
		}

        //add the blit rules
        if (modelSO.BlitRulesList != null)
        {
            for (int i = 0; i < modelSO.BlitRulesList.Count; i++)
            {
                if (!currentlyEnabledBlitRules.Contains(modelSO.BlitRulesList[i]))
                {
                    // Rules in disabled groups stay out of the enabled list, so they neither blit
                    // nor count as added later.
                    if(disabledRuleGroups == null || (!disabledRuleGroups.Contains(modelSO.BlitRulesList[i].ruleGroupId)) )
                    	currentlyEnabledBlitRules.Add(modelSO.BlitRulesList[i]);
                }
            }
        }

        //add the position anchor rules
        if (modelSO.PositionAnchorRulesList != null)
        {
            for (int i = 0; i < modelSO.PositionAnchorRulesList.Count; i++)
            {
                if (!currentlyEnabledPositionAnchorRules.Contains(modelSO.PositionAnchorRulesList[i]))
                    currentlyEnabledPositionAnchorRules.Add(modelSO.PositionAnchorRulesList[i]);
            }
        }

		if(modelSO.RelatedModelSpecsList != null)
		{
			for(int i = 0; i < modelSO.RelatedModelSpecsList.Count; i++)
			{
				// Stops when relatedGOs is shorter than the spec list; Initialize builds both with
				// the same count, null placeholders included.
				if(modelInGame.relatedGOs.Count <= i)
					break;

				//enable related game objects with their material modifications
			    if(modelInGame.relatedGOs[i] != null && modelSO.RelatedModelSpecsList[i].AppearancesList != null && modelSO.RelatedModelSpecsList[i].AppearancesList.Count > 0)
				{
					Renderer rend = modelInGame.relatedGOs[i].GetComponent<Renderer>();
					if(rend == null)
						rend = modelInGame.relatedGOs[i].GetComponentInChildren<Renderer>();
					
					List<int> modifiedMaterials = ApplyAppearances(rend, modelSO.RelatedModelSpecsList[i].AppearancesList, modelSO);
					CheckBlitClashesWithModifiedMaterials(modelSO.RelatedModelSpecsList[i].RelatedGOName, modifiedMaterials);
				}
			}
		}

		return true;
    }

    /// <summary>
    /// Returns false when the item is not equippable even in theory, for instance an item flagged
    /// unavailableIfOfficialKitEquipped while a kit item is worn; true when it was not equipped or
    /// once its model is unequipped. A root call opens and closes its own session with immediate
    /// blits. Unequipping one official kit item unequips its whole kit, passing the hash down so
    /// siblings do not repeat the sweep.
    /// </summary>
    private bool UnequipInternal(CustomizationItemData item, bool isInternalLoop = false, int officialKitHashRecursion = -1)
    {
    	if(!IsEquippable(item, true))
			return false;

		if(!IsEquipped(item))
            return true;

        if(!isInternalLoop)
        	InitializeSession();

       //if official kit, unequip all other items of the kit as well
		if(officialKitHashRecursion == -1 && item.model.HasOfficialKit())
		{
			//reccurent check : we are the first in the currently equipping recursion, so we params/clean up the state 
			officialKitHashRecursion = item.model.GetOfficialKitHash();

			List<CustomizationItemData> officialKitOtherItems = myManager.GetCustomizationItemsOfOfficialKit(item.model.GetOfficialKitHash());
			if(officialKitOtherItems != null)
			{
				//unequip other items in the kit
	            for(int i = 0; i < officialKitOtherItems.Count; i++)
				{
					if (officialKitOtherItems[i] != item)
						UnequipInternal(officialKitOtherItems[i], true, officialKitHashRecursion);
				}
			}
    	}

		//modelour modifications
		bool success = UnequipModel(item.model);

        if(success)
		{
			// Removed only after UnequipModel succeeded; UnequipAll depends on this removal to
			// move on to the next id.
			equippedItems.Remove(item.id);

	        if(!isInternalLoop) //end of root set, post finalization
				FinalizeSession(true, true, true);

	        return true;
		}

        return false;
    }

    /// <summary>
    /// Drops the model's blit and anchor rules, deactivates its main and alternative objects, and
    /// withdraws its claim on weather-affected materials; materials swapped by appearances stay on
    /// their renderers.
    /// </summary>
    private bool UnequipModel(CharacterCustomizationModelSO modelSO)
    {
        //return false if not in the dictionary (mistake in the setup or deliberate)
        if (!modelDataToInGameReferences.ContainsKey(modelSO))
			return false;

        CharacterCustomizationModelInGame modelInGame = modelDataToInGameReferences[modelSO];

        //remove the blit rules

        if (modelSO.BlitRulesList != null)
        {
            for (int i = 0; i < modelSO.BlitRulesList.Count; i++)
            {
                if (currentlyEnabledBlitRules.Contains(modelSO.BlitRulesList[i]))
                    currentlyEnabledBlitRules.Remove(modelSO.BlitRulesList[i]);
            }
        }

        //remove the position anchor rules
        if (modelSO.PositionAnchorRulesList != null)
        {
            for (int i = 0; i < modelSO.PositionAnchorRulesList.Count; i++)
            {
                if (currentlyEnabledPositionAnchorRules.Contains(modelSO.PositionAnchorRulesList[i]))
                    currentlyEnabledPositionAnchorRules.Remove(modelSO.PositionAnchorRulesList[i]);
            }
        }

        if(modelInGame.GO != null)
			modelInGame.GO.SetActive(false);

		if(modelInGame.alternativeGO != null && modelInGame.alternativeGO.Count > 0)
		{
			for(int i = 0; i < modelInGame.alternativeGO.Count; i++)
			{
				if(modelInGame.alternativeGO[i].GO != null)
					modelInGame.alternativeGO[i].GO.SetActive(false);
			}
		}
        
        //check weather affected objects
        for (int i = currentlyEquippedWeatherAffectdMaterials.Count - 1; i >= 0; i--)
        {
            // Walks backwards so RemoveAt does not skip the next entry; an entry goes only when
            // its last requesting model leaves.
            if (currentlyEquippedWeatherAffectdMaterials[i].HasRequestor(modelSO))
            {
                currentlyEquippedWeatherAffectdMaterials[i].RemoveRequestor(modelSO);
                if (!currentlyEquippedWeatherAffectdMaterials[i].HasRequestors())
                    currentlyEquippedWeatherAffectdMaterials.RemoveAt(i);
            }
        }

		return true;
    }

    /*
     * Returns all the valid appearance indexes
     */
    private List<int> ApplyAppearances(Renderer renderer, List<CharacterCustomizationModelSO.Appearance> appearances, CharacterCustomizationModelSO requestor)
    {
		// For each appearance index j below the renderer's material count, a set material replaces
		// slot j, after releasing the render textures recorded for that slot and destroying the
		// old instance; then textures, tints and weather registration are applied. Returns the
		// indexes that got a material or a texture, which callers use to flag blits drawn on those
		// slots. A null renderer or list gives an empty list.
		List<int> validAppearances = new List<int>();

		//apply the material, diffuse, normal and specular maps, color and specular color tint
		if(renderer != null && appearances != null)
		{
			// Renderer.materials returns this renderer's own material instances, so destroying and
			// replacing entries here affects only this renderer.
			Material[] mats = renderer.materials;

			if(mats != null)
			{
		        for (int j = 0; j < appearances.Count; j++)
		        {
		        	// Appearances beyond the renderer's slot count are ignored; with 2 materials
		        	// and 3 appearances, index 2 is skipped.
		        	if(mats.Length <= j) break;

		        	if(appearances[j].material != null)
		        	{
		        		//Erase potentially instanciated render textures by this renderer on this matidx
                        if (mats[j] != null)
                        {
                            // Render textures made by BlitInstance hang on the old material; they
                            // are released and destroyed before it goes, and the slot's record is
                            // removed so a later blit creates a fresh one.
                            if (instantiatedRenderTextures.ContainsKey(renderer) && instantiatedRenderTextures[renderer].ContainsKey(j))
                            {
                                for (int k = 0; k < instantiatedRenderTextures[renderer][j].Count; k++)
                                {
                                    RenderTexture oldConventionalRenderTexture = mats[j].GetTexture(instantiatedRenderTextures[renderer][j][k]) as RenderTexture;
                                    if (oldConventionalRenderTexture != null)
                                    {
                                        oldConventionalRenderTexture.Release();
                                        Destroy(oldConventionalRenderTexture);
                                    }
                                }
                                
                                instantiatedRenderTextures[renderer].Remove(j);
                            }

                            Destroy(mats[j]);
                        }

		        		// Counted toward MATERIAL_INST, which FinalizeSession uses to request an
		        		// asset unload.
		        		mats[j] = appearances[j].material;
                        MATERIAL_INST++;
                        validAppearances.Add(j);
		        	}
		        }

		        //reinsert the modified mats in the array (useless maybe but sure)
                renderer.materials = mats;

                //set custom textures after the materials are in place
                for (int j = 0; j < appearances.Count; j++)
                {
                	if(renderer.materials.Length <= j) break;

                	//diffuse
		        	if(appearances[j].mainTexture != null)
                	{
                        // The main texture goes to the shader property named _Texture and marks
                        // the index as modified even when no material was swapped.
                        renderer.materials[j].SetTexture("_Texture", appearances[j].mainTexture);
                        if (!validAppearances.Contains(j))
                            validAppearances.Add(j);
                    }

                    //other textures
                    if (appearances[j].otherTextures != null)
                    {
                        bool textured = false;
                        for (int k = 0; k < appearances[j].otherTextures.Count; k++)
                        {
                            // Every named texture is set; the index counts as modified once at
                            // least one entry exists.
                            renderer.materials[j].SetTexture(appearances[j].otherTextures[k].textureName, appearances[j].otherTextures[k].texture);
                            textured = true;
                        }
                        if (textured && !validAppearances.Contains(j))
                            validAppearances.Add(j);
                    }

                    //color and specular tints
                    if(appearances[j].setTint)
                    {
		        		// Tint and specular are written only when setTint is on; otherwise the
		        		// material keeps its own colors.
		        		renderer.materials[j].SetColor("_Color", appearances[j].tint);
		        		renderer.materials[j].SetColor("_SpecularColor", appearances[j].specular);
                    }

                    //set up weather affectance
                    if (appearances[j].weatherAffected)
                    {
                        // Weather entries are keyed by renderer and material index; another model
                        // appearing on the same slot joins as a requestor instead of creating a
                        // second entry, and UnequipModel drops the entry once no requestor
                        // remains.
                        WeatherAffectedMaterialData weatherAffecetMat = null;
                        for (int k = 0; k < currentlyEquippedWeatherAffectdMaterials.Count; k++)
                        {
                            //if already exists, add ourselves to the list (we share the mat/weather settings with ourselves, aka we don't need to add the same thing twice because we already know how to shape it basically)
                            if (currentlyEquippedWeatherAffectdMaterials[k].renderer == renderer && currentlyEquippedWeatherAffectdMaterials[k].materialIdx == j)
                            {
                                weatherAffecetMat = currentlyEquippedWeatherAffectdMaterials[k];
                                weatherAffecetMat.AddRequestor(requestor);
                                break;
                            }
                        }

                        //if not exists, create anew and add
                        if (weatherAffecetMat == null)
                        {
                            weatherAffecetMat = new WeatherAffectedMaterialData(requestor, renderer, j);
                            currentlyEquippedWeatherAffectdMaterials.Add(weatherAffecetMat);
                        }

                        //set custom/default weather variations
                        if (appearances[j].customWeatherData)
                        {
                            // Whichever kind the latest appearance sets replaces that field on the
                            // shared entry; the other field keeps its earlier value.
                            weatherAffecetMat.customWeatherVariations = appearances[j].customWeatherVariations;
                        } else
                        {
                            weatherAffecetMat.defaultWeatherVariationsCategory = appearances[j].defaultWeatherVariationsCategory;
                        }
                        
                    }
		        }
			}

	        //little update since we changed all the materials at once
	        MaterialSharer shareScript = renderer.GetComponent<MaterialSharer>();
			// Notified on every call with a renderer, even when no material changed.
			if(shareScript != null)
				shareScript.OnMaterialChanged();
		}

		return validAppearances;
    }

    /// <summary>
    /// Copies rather than aliases, since equippedItems keeps changing during the session.
    /// </summary>
    private void SaveEquippedItems()
    {
		lastEquippedItems.Clear(); 	//remove the items from previous session

		for(int i = 0; i < equippedItems.Count; i++)
        	lastEquippedItems.Add(equippedItems[i]);
	}

    private void SaveEnabledBlitRules()
    {
        lastEnabledBlitRules.Clear();        //remove the rules from previous session

        for (int i = 0; i < currentlyEnabledBlitRules.Count; i++)
            lastEnabledBlitRules.Add(currentlyEnabledBlitRules[i]);
    }

    private void SaveEnabledPositionAnchorRules()
    {
        lastEnabledPositionAnchorRules.Clear();        //remove the rules from previous session

        for (int i = 0; i < currentlyEnabledPositionAnchorRules.Count; i++)
            lastEnabledPositionAnchorRules.Add(currentlyEnabledPositionAnchorRules[i]);
    }

    //check the effective ones (used by the model we target), only used when we apply materials (which we might just have overwritten)
    private void CheckBlitClashesWithModifiedMaterials(string GOName, List<int> modifiedMaterials)
    {
        // Scans the rules enabled at session start for ones drawing on the named object: direct
        // rules match an instance by object name and destination material index, attachToPosition
        // rules match through the currently enabled anchors of their tag. A null modifiedMaterials
        // matches any index, used when an object was only reactivated. Matches go to
        // possiblyClashingBlitRules once each.
        for (int i = 0; i < lastEnabledBlitRules.Count; i++)
        {
        	//don't account for type 3 rules here
            if (!lastEnabledBlitRules[i].attachToPosition)
            {
                for (int j = 0; j < lastEnabledBlitRules[i].blitInstances.Count; j++)
                {
                    if (GOName.Equals(lastEnabledBlitRules[i].blitInstances[j].goName) &&
                        ( (modifiedMaterials == null) || modifiedMaterials.Contains(lastEnabledBlitRules[i].blitInstances[j].destMaterialIdx)) ) //material overwrite/copy, we potentially need to recheck (null = forced, for position anchor rule)
                    {
                        if (!possiblyClashingBlitRules.Contains(lastEnabledBlitRules[i]))
                            possiblyClashingBlitRules.Add(lastEnabledBlitRules[i]);
                    }
                }
            } else //blitting onto position anchor rule instance(s)
            {
                if (positionAnchorRuleByRuleTag.ContainsKey(lastEnabledBlitRules[i].positionAnchorRuleTag))
                {
                    List<CharacterCustomizationModelSO.PositionAnchorRule> pRules = positionAnchorRuleByRuleTag[lastEnabledBlitRules[i].positionAnchorRuleTag];

                    for (int j = 0; j < pRules.Count; j++)
                    {
                        if (!currentlyEnabledPositionAnchorRules.Contains(pRules[j])) continue;

                        if (GOName.Equals(pRules[j].blitInstance.goName) &&
                        ((modifiedMaterials == null) || modifiedMaterials.Contains(pRules[j].blitInstance.destMaterialIdx))) //material overwrite/copy, we potentially need to recheck (null = forced, for position anchor rule)
                        {
                            if (!possiblyClashingBlitRules.Contains(lastEnabledBlitRules[i]))
                                possiblyClashingBlitRules.Add(lastEnabledBlitRules[i]);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Blit queue shared by UpdateBlitsPreparation, which fills and sorts it, and UpdateBlits,
    /// which walks it from blitsToBeAddedIdx; timeToWait and sw pace the delayed walk across
    /// frames.
    /// </summary>
    private List<CharacterCustomizationModelSO.BlitRule> blitsToBeAdded = new List<CharacterCustomizationModelSO.BlitRule>();
    private int blitsToBeAddedIdx = 0;
    private float timeToWait = 0f;
    private Stopwatch sw = new Stopwatch();

    /// <summary>
    /// Turns the session's rule changes into a sorted blit queue, where a target is the triple of
    /// object name, material index and texture property. Removed rules are erased and each enabled
    /// rule sharing one of their targets is queued again; added rules, rules tied to anchors that
    /// appeared or vanished, text rules whose string index changed and earlier flagged clashes are
    /// queued; for each added rule, its targets are erased once and all enabled rules sharing them
    /// are queued.
    /// </summary>
    private void UpdateBlitsPreparation(List<int> changedWriteInstances = null, bool updateImmediately = false)
    {
    	//blit rules to be removed (reset to initial states), to be added, or possibly clashing ones to be re-added again
        List<CharacterCustomizationModelSO.BlitRule> blitsToBeRemoved = new List<CharacterCustomizationModelSO.BlitRule>();
        List<CharacterCustomizationModelSO.BlitRule> possiblyClashingBlitRulesFinal = new List<CharacterCustomizationModelSO.BlitRule>();

        // Clearing here discards any blits still pending from an earlier delayed walk.
        blitsToBeAdded.Clear();

        //crossreference to determine what blits are added or removed
        for (int i = 0; i < lastEnabledBlitRules.Count; i++)
        {
            if (!currentlyEnabledBlitRules.Contains(lastEnabledBlitRules[i]))
            {
                blitsToBeRemoved.Add(lastEnabledBlitRules[i]);
            }
        }

        for (int i = 0; i < currentlyEnabledBlitRules.Count; i++)
        {
            if (!lastEnabledBlitRules.Contains(currentlyEnabledBlitRules[i]))
            {
                blitsToBeAdded.Add(currentlyEnabledBlitRules[i]);
            }
        }

        for (int i = 0; i < possiblyClashingBlitRules.Count; i++)
        {
            // Flagged rules that were unequipped meanwhile are dropped; their removal is handled
            // through blitsToBeRemoved instead.
            if (currentlyEnabledBlitRules.Contains(possiblyClashingBlitRules[i]))
            {
                possiblyClashingBlitRulesFinal.Add(possiblyClashingBlitRules[i]);
            }
        }

        //cleanup the old buffers
        possiblyClashingBlitRules.Clear();

        //add blit rules that are referenced in position anchor rules if one was removed or added
        for (int i = 0; i < lastEnabledPositionAnchorRules.Count; i++)
        {
            // When an anchor appears or vanishes, every enabled attachToPosition rule with that
            // tag redraws, because its set of targets changed.
            if (!currentlyEnabledPositionAnchorRules.Contains(lastEnabledPositionAnchorRules[i]))
            {
                for (int j = 0; j < currentlyEnabledBlitRules.Count; j++)
                {
                    if (!currentlyEnabledBlitRules[j].attachToPosition) continue;

                    if (lastEnabledPositionAnchorRules[i].ruleTag.Equals(currentlyEnabledBlitRules[j].positionAnchorRuleTag) &&
                        !possiblyClashingBlitRulesFinal.Contains(currentlyEnabledBlitRules[j]))
                        possiblyClashingBlitRulesFinal.Add(currentlyEnabledBlitRules[j]);
                }
            }
        }
        for (int i = 0; i < currentlyEnabledPositionAnchorRules.Count; i++)
        {
            if (!lastEnabledPositionAnchorRules.Contains(currentlyEnabledPositionAnchorRules[i]))
            {
                for (int j = 0; j < currentlyEnabledBlitRules.Count; j++)
                {
                    if (!currentlyEnabledBlitRules[j].attachToPosition) continue;
                    
                    if (currentlyEnabledPositionAnchorRules[i].ruleTag.Equals(currentlyEnabledBlitRules[j].positionAnchorRuleTag) &&
                        !possiblyClashingBlitRulesFinal.Contains(currentlyEnabledBlitRules[j]))
                        possiblyClashingBlitRulesFinal.Add(currentlyEnabledBlitRules[j]);
                }
            }
        }

        //check for written text changes
        if (changedWriteInstances != null)
        {
        	// Text rules are picked by writeInstanceRef; with changed index 1, each enabled rule
        	// with writeText and writeInstanceRef 1 is queued even when nothing else changed.
        	for (int k = 0; k < changedWriteInstances.Count; k++)
        	{
        		int index = changedWriteInstances[k];

        		for (int i = 0; i < currentlyEnabledBlitRules.Count; i++)
	            {
	                if ( currentlyEnabledBlitRules[i].writeText && currentlyEnabledBlitRules[i].writeInstanceRef == index)
	                {
	                    if (!blitsToBeAdded.Contains(currentlyEnabledBlitRules[i]))
						{
							blitsToBeAdded.Add(currentlyEnabledBlitRules[i]);
						}
	                }
	            }
        	}
        }

        //unblit instances to be redone after a delete
        for (int i = 0; i < blitsToBeRemoved.Count; i++)
        {
            CharacterCustomizationModelSO.BlitRule brule = blitsToBeRemoved[i];

            //blitting straight on object's material
            if (!brule.attachToPosition)
            {
                if (!blitRuleToBlitInstancesGOs.ContainsKey(brule))
                    continue;

                List<GameObject> gos = blitRuleToBlitInstancesGOs[brule];

                if (gos == null) continue; //unlikely

                // Discarding the removed rule's drawing also wipes every other drawing on that
                // render texture, so each enabled rule on the same triple is queued to redraw; one
                // matching instance per rule is enough, hence the break.
                for (int j = 0; j < gos.Count; j++)
                {
                    if (gos[j] != null)
                    {
                        //need to do the material erase here
                        UnblitInstance(gos[j], brule.blitInstances[j].destMaterialIdx, brule.blitInstances[j].destMaterialTextureName);

                        //also need to unblit the surviving rules if they were needed for some reason to blit on top of a removed rule (happens with a stack of snapshot preview for example)
                        for (int k = 0; k < currentlyEnabledBlitRules.Count; k++)
                        {
                        	//blitting straight on object's material
                        	if(!currentlyEnabledBlitRules[k].attachToPosition)
                        	{
	                            for (int l = 0; l < currentlyEnabledBlitRules[k].blitInstances.Count; l++)
	                            {
	                                if (currentlyEnabledBlitRules[k].blitInstances[l].goName.Equals(brule.blitInstances[j].goName) &&
	                                    currentlyEnabledBlitRules[k].blitInstances[l].destMaterialIdx == brule.blitInstances[j].destMaterialIdx &&
	                                    currentlyEnabledBlitRules[k].blitInstances[l].destMaterialTextureName.Equals(brule.blitInstances[j].destMaterialTextureName))
	                                {
	                                	if(!possiblyClashingBlitRulesFinal.Contains(currentlyEnabledBlitRules[k]))
		            						possiblyClashingBlitRulesFinal.Add(currentlyEnabledBlitRules[k]);

	                                    break;
	                                }
	                            }
	                        } else //blitting onto position anchor rule instance
	                        {
	                            if (!positionAnchorRuleByRuleTag.ContainsKey(currentlyEnabledBlitRules[k].positionAnchorRuleTag)) continue;

                                List<CharacterCustomizationModelSO.PositionAnchorRule> pRules = positionAnchorRuleByRuleTag[currentlyEnabledBlitRules[k].positionAnchorRuleTag];
                                if (pRules == null) continue;


                                for (int l = 0; l < pRules.Count; l++)
                                {
                        			if (!currentlyEnabledPositionAnchorRules.Contains(pRules[l])) continue;

                                    if (pRules[l].blitInstance.goName.Equals(brule.blitInstances[j].goName) &&
                                        pRules[l].blitInstance.destMaterialIdx == brule.blitInstances[j].destMaterialIdx &&
                                        pRules[l].blitInstance.destMaterialTextureName.Equals(brule.blitInstances[j].destMaterialTextureName))
                                    {
                                    	if(!possiblyClashingBlitRulesFinal.Contains(currentlyEnabledBlitRules[k]))
		            						possiblyClashingBlitRulesFinal.Add(currentlyEnabledBlitRules[k]);

                                        break;
                                    }
                                }
	                        }
                        }
                    }
                }

            } else //blitting onto position anchor rule instance
            {
                // Removed anchor-based rules are erased from their tag's anchors that are still
                // enabled; anchors that vanished are not touched here.
                if (!positionAnchorRuleByRuleTag.ContainsKey(brule.positionAnchorRuleTag)) continue;

                List<CharacterCustomizationModelSO.PositionAnchorRule> pRules = positionAnchorRuleByRuleTag[brule.positionAnchorRuleTag];

                if (pRules == null) continue; 

                for (int j = 0; j < pRules.Count; j++)
                {
        			if (!currentlyEnabledPositionAnchorRules.Contains(pRules[j])) continue;

        			if (positionAnchorRuleToBlitInstanceGOs.ContainsKey(pRules[j]))
        			{
        				GameObject go = positionAnchorRuleToBlitInstanceGOs[pRules[j]];
        				if(go != null)
        				{
        	            	//need to do the material erase here
	                        UnblitInstance(go, pRules[j].blitInstance.destMaterialIdx, pRules[j].blitInstance.destMaterialTextureName);

                            //also need to unblit the surviving rules if they were needed for some reason to blit on top of a removed rule (happens with a stack of snapshot preview for example)
                            for (int k = 0; k < currentlyEnabledBlitRules.Count; k++)
	                        {
	                        	//blitting straight on object
	                        	if(!currentlyEnabledBlitRules[k].attachToPosition)
	                        	{
		                            for (int l = 0; l < currentlyEnabledBlitRules[k].blitInstances.Count; l++)
		                            {
		                                if (currentlyEnabledBlitRules[k].blitInstances[l].goName.Equals(pRules[j].blitInstance.goName) &&
		                                    currentlyEnabledBlitRules[k].blitInstances[l].destMaterialIdx == pRules[j].blitInstance.destMaterialIdx &&
		                                    currentlyEnabledBlitRules[k].blitInstances[l].destMaterialTextureName.Equals(pRules[j].blitInstance.destMaterialTextureName))
		                                {
                						if(!possiblyClashingBlitRulesFinal.Contains(currentlyEnabledBlitRules[k]))
    		            						possiblyClashingBlitRulesFinal.Add(currentlyEnabledBlitRules[k]);

		                                    break;
		                                }
		                            }
		                        } else //blitting onto position anchor rule instance
		                        {
		                            if (!positionAnchorRuleByRuleTag.ContainsKey(currentlyEnabledBlitRules[k].positionAnchorRuleTag)) continue;

	                                List<CharacterCustomizationModelSO.PositionAnchorRule> pRules2 = positionAnchorRuleByRuleTag[currentlyEnabledBlitRules[k].positionAnchorRuleTag];
	                                if (pRules2 == null) continue;

	                                for (int l = 0; l < pRules2.Count; l++)
	                                {
	                        			if (!currentlyEnabledPositionAnchorRules.Contains(pRules2[l])) continue;

	                                    if (pRules2[l].blitInstance.goName.Equals(pRules[j].blitInstance.goName) &&
	                                        pRules2[l].blitInstance.destMaterialIdx == pRules[j].blitInstance.destMaterialIdx &&
	                                        pRules2[l].blitInstance.destMaterialTextureName.Equals(pRules[j].blitInstance.destMaterialTextureName))
	                                    {
                						if(!possiblyClashingBlitRulesFinal.Contains(currentlyEnabledBlitRules[k]))
    		            						possiblyClashingBlitRulesFinal.Add(currentlyEnabledBlitRules[k]);

	                                        break;
	                                    }
	                                }
		                        }
	                        }
        				}
        			}
                }
            }

        }

        //list the enabled rules that blit onto the same instances as the added ones, unblit those instances and reblit the rules
        //done after because of the "White Belongs to Black" rule (must undo all in reverse order of blitting)
        for (int i = 0; i < blitsToBeAdded.Count; i++)
        {
            CharacterCustomizationModelSO.BlitRule brule = blitsToBeAdded[i];

            //blitting straight on object's material
            if (!brule.attachToPosition)
            {
                if (!blitRuleToBlitInstancesGOs.ContainsKey(brule))
                    continue;

                List<GameObject> gos = blitRuleToBlitInstancesGOs[brule];

                if (gos == null) continue;

                for (int j = 0; j < gos.Count; j++)
                {
                    if (gos[j] == null) continue;

                    // The added rule is itself in the enabled list, so it always matches its own
                    // target: each live target of an added rule is erased once, on the first
                    // matching rule not yet queued, and all rules sharing it are queued to redraw
                    // in priority order.
                    for (int k = 0; k < currentlyEnabledBlitRules.Count; k++)
                    {
                        if (!currentlyEnabledBlitRules[k].attachToPosition)
                        {
                            for (int l = 0; l < currentlyEnabledBlitRules[k].blitInstances.Count; l++)
                            {
                                if (currentlyEnabledBlitRules[k].blitInstances[l].goName.Equals(brule.blitInstances[j].goName) &&
                                    currentlyEnabledBlitRules[k].blitInstances[l].destMaterialIdx == brule.blitInstances[j].destMaterialIdx &&
                                    currentlyEnabledBlitRules[k].blitInstances[l].destMaterialTextureName.Equals(brule.blitInstances[j].destMaterialTextureName))
                                {
                                    if (!possiblyClashingBlitRulesFinal.Contains(currentlyEnabledBlitRules[k]))
                                    {
                                        possiblyClashingBlitRulesFinal.Add(currentlyEnabledBlitRules[k]);
                                        // Erasing only when a rule is newly queued avoids
                                        // discarding the texture again for rules already scheduled
                                        // to draw onto it.
                                        UnblitInstance(gos[j], brule.blitInstances[j].destMaterialIdx, brule.blitInstances[j].destMaterialTextureName);
                                    }

                                    break;
                                }
                            }
                        } else //blitting onto position anchor rule instance
                        {
                            if (!positionAnchorRuleByRuleTag.ContainsKey(currentlyEnabledBlitRules[k].positionAnchorRuleTag)) continue;

                            List<CharacterCustomizationModelSO.PositionAnchorRule> pRules = positionAnchorRuleByRuleTag[currentlyEnabledBlitRules[k].positionAnchorRuleTag];
                            if (pRules == null) continue;

                            for (int l = 0; l < pRules.Count; l++)
                            {
                                if (!currentlyEnabledPositionAnchorRules.Contains(pRules[l])) continue;

                                if (pRules[l].blitInstance.goName.Equals(brule.blitInstances[j].goName) &&
                                    pRules[l].blitInstance.destMaterialIdx == brule.blitInstances[j].destMaterialIdx &&
                                    pRules[l].blitInstance.destMaterialTextureName.Equals(brule.blitInstances[j].destMaterialTextureName))
                                {
                                    if (!possiblyClashingBlitRulesFinal.Contains(currentlyEnabledBlitRules[k]))
                                    {
                                        possiblyClashingBlitRulesFinal.Add(currentlyEnabledBlitRules[k]);
                                        UnblitInstance(gos[j], brule.blitInstances[j].destMaterialIdx, brule.blitInstances[j].destMaterialTextureName);
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
            } else //blitting onto position anchor rule instance
            {
                if (!positionAnchorRuleByRuleTag.ContainsKey(brule.positionAnchorRuleTag)) continue;

                List<CharacterCustomizationModelSO.PositionAnchorRule> pRules = positionAnchorRuleByRuleTag[brule.positionAnchorRuleTag];

                if (pRules == null) continue;

                for (int j = 0; j < pRules.Count; j++)
                {
                    if (!currentlyEnabledPositionAnchorRules.Contains(pRules[j])) continue;

                    if (!positionAnchorRuleToBlitInstanceGOs.ContainsKey(pRules[j])) continue;

                    GameObject go = positionAnchorRuleToBlitInstanceGOs[pRules[j]];
                    if (go == null) continue;

                    for (int k = 0; k < currentlyEnabledBlitRules.Count; k++)
                    {
                        if (!currentlyEnabledBlitRules[k].attachToPosition)
                        {
                            for (int l = 0; l < currentlyEnabledBlitRules[k].blitInstances.Count; l++)
                            {
                                if (currentlyEnabledBlitRules[k].blitInstances[l].goName.Equals(pRules[j].blitInstance.goName) &&
                                    currentlyEnabledBlitRules[k].blitInstances[l].destMaterialIdx == pRules[j].blitInstance.destMaterialIdx &&
                                    currentlyEnabledBlitRules[k].blitInstances[l].destMaterialTextureName.Equals(pRules[j].blitInstance.destMaterialTextureName))
                                {
                                    if (!possiblyClashingBlitRulesFinal.Contains(currentlyEnabledBlitRules[k]))
                                    {
                                        possiblyClashingBlitRulesFinal.Add(currentlyEnabledBlitRules[k]);
                                        UnblitInstance(go, pRules[j].blitInstance.destMaterialIdx, pRules[j].blitInstance.destMaterialTextureName);
                                    }

                                    break;
                                }
                            }
                        } else //blitting onto position anchor rule instance
                        {
                            if (!positionAnchorRuleByRuleTag.ContainsKey(currentlyEnabledBlitRules[k].positionAnchorRuleTag)) continue;

                            List<CharacterCustomizationModelSO.PositionAnchorRule> pRules2 = positionAnchorRuleByRuleTag[currentlyEnabledBlitRules[k].positionAnchorRuleTag];
                            if (pRules2 == null) continue;

                            for (int l = 0; l < pRules2.Count; l++)
                            {
                                if (!currentlyEnabledPositionAnchorRules.Contains(pRules2[l])) continue;

                                if (pRules2[l].blitInstance.goName.Equals(pRules[j].blitInstance.goName) &&
                                    pRules2[l].blitInstance.destMaterialIdx == pRules[j].blitInstance.destMaterialIdx &&
                                    pRules2[l].blitInstance.destMaterialTextureName.Equals(pRules[j].blitInstance.destMaterialTextureName))
                                {
                                    if (!possiblyClashingBlitRulesFinal.Contains(currentlyEnabledBlitRules[k]))
                                    {
                                        possiblyClashingBlitRulesFinal.Add(currentlyEnabledBlitRules[k]);
                                        UnblitInstance(go, pRules[j].blitInstance.destMaterialIdx, pRules[j].blitInstance.destMaterialTextureName);
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        //add potentially impacted blits
        for (int i = 0; i < possiblyClashingBlitRulesFinal.Count; i++)
        {
            // Merging without duplicates draws each rule once per pass; the sort below is
            // ascending and OrderBy keeps list order for equal priorities, so priority 0 rules,
            // the ones that overwrite, draw first and later rules land on top.
            if (!blitsToBeAdded.Contains(possiblyClashingBlitRulesFinal[i]))
                blitsToBeAdded.Add(possiblyClashingBlitRulesFinal[i]);
        }

        //sort by priority
        blitsToBeAdded = blitsToBeAdded.OrderBy(a => a.blitPriority).ToList();

        //refresh what needs refreshing
        blitsToBeAddedIdx = 0;
        timeToWait = 0;

        // Immediate mode walks the whole queue now; otherwise Update works through it in later
        // frames.
        if(updateImmediately)
        	UpdateBlits(false);
    }

    /// <summary>
    /// Walks the queue from blitsToBeAddedIdx. A non-delayed call draws every remaining rule and
    /// cleans up. A delayed call draws rules within the frame until the stopwatch, which
    /// accumulates across rules until reset, passes 10 ms; the elapsed time plus 0.166 s then
    /// becomes a wait counted down by later frames. Three rules of 4 ms each reach 12 ms on the
    /// third, setting a wait of 0.178 s.
    /// </summary>
    public void UpdateBlits(bool delayed)
    {
		// Delayed calls on an empty queue leave state untouched; a non-delayed call on an empty
		// queue still refreshes the material sharing objects and resets the queue.
		if (blitsToBeAddedIdx >= blitsToBeAdded.Count)                                  //cleanup
        {
			if(!delayed)
			{
				CheckRuntimeMaterialSharingObjects();     //update runtime sharing objects

				blitsToBeAddedIdx = 0;
				blitsToBeAdded.Clear();
				timeToWait = 0f;
			}

			return;
        }

        timeToWait -= Time.deltaTime;

        //do all the instances if we didn't ask for a delayed blitting
        while(!delayed || timeToWait <= 0f)
    	{
	    	if(delayed)
	    		sw.Start();

	    	int k = blitsToBeAddedIdx;

	        CharacterCustomizationModelSO.BlitRule brule = blitsToBeAdded[k];

	        //apply blit to instances
	        if (!brule.attachToPosition)
	        {
	            if (blitRuleToBlitInstancesGOs.ContainsKey(brule))
	            {
	                List<GameObject> gos = blitRuleToBlitInstancesGOs[brule];

	                if (gos != null)
	                {
	                    for (int j = 0; j < gos.Count; j++)
	                    {
	                        if (gos[j] != null)
	                        {
	                            //compute manual rect at instance level if applicable
	                            Rect? destRect = null;
	                            Rect? srcRect = null;

	                            // Without customRects a direct rule passes null for both rects;
	                            // with them the source rect comes from the rule and the
	                            // destination from the instance when it has its own rect, else
	                            // from the rule.
	                            if (brule.customRects)
	                            {
                                    srcRect = brule.sourceRect;

	                                if (brule.blitInstances[j].useSpecificDestRect)
	                                {
	                                    destRect = brule.blitInstances[j].instanceSpecificBlitRect;
	                                } else
	                                {
	                                    destRect = brule.destRect;
	                                }
	                            }

	                            // Priority below 1 sets discardPrevious, so priority 0 rules clear
	                            // the target before drawing; a writeText rule passes its string
	                            // index, others pass null.
	                            BlitInstanceData data = new BlitInstanceData(
	                            	gos[j],
	                            	brule.blitInstances[j].destMaterialIdx, 
			                        brule.blitInstances[j].destMaterialTextureName, brule.renderTextureMinSquare, brule.renderTextureGeneratorGroupId, 
			                        destRect, 
			                        srcRect, 
			                        brule.blitMaterial, brule.blitTexture, brule.tint, brule.specular, brule.customParameters,
			                        (brule.blitPriority < 1), //there is an overwrite only if rule priority is 0 since we covered all the potential clash situations
			                        (brule.writeText) ? brule.writeInstanceRef : (int?)null, //written instance out?
			                        brule.textPosition, brule.textDefinition, ref brule);

		                    BlitInstance(data);
	                        }
	                    }
	                }
	            }
	        } else //overwrite position anchor rule blitting code
	        {
	            if (positionAnchorRuleByRuleTag.ContainsKey(brule.positionAnchorRuleTag))
	            {
	                List<CharacterCustomizationModelSO.PositionAnchorRule> pRules = positionAnchorRuleByRuleTag[brule.positionAnchorRuleTag];
	                if (pRules != null)
	                {
	                    for (int j = 0; j < pRules.Count; j++)
	                    {
		        			if (!currentlyEnabledPositionAnchorRules.Contains(pRules[j])) continue;

	        				if (positionAnchorRuleToBlitInstanceGOs.ContainsKey(pRules[j]))
	        				{
	        					GameObject go = positionAnchorRuleToBlitInstanceGOs[pRules[j]];
	        					if(go != null)
	        					{
				                    //compute manual rect at instance level if applicable
				                    Rect? destRect = null;
				                    Rect? srcRect = null;

				                    if (brule.customRects)
				                    {
	                                    srcRect = brule.sourceRect;
				                        
				                        if (pRules[j].blitInstance.useSpecificDestRect)
				                        {
				                            destRect = pRules[j].blitInstance.instanceSpecificBlitRect;
				                        } else
				                        {
				                            destRect = brule.destRect;
				                        }
				                    } else //default rects
				                    {
				                    	// Anchor rules without custom rects use the full texture
				                    	// on both sides; the destination is then scaled by the
				                    	// anchor's factor and moved onto the anchor's center using
				                    	// the rule's pivot.
				                    	srcRect = new Rect(0f, 0f, 1f, 1f);
				                    	destRect = new Rect(0f, 0f, 1f, 1f);
				                    }

				                    //scale within chosen blit rect
				                    destRect = destRect.Value.Scale(pRules[j].blitRectScaleFactor, pRules[j].blitRectScaleFactor);

				                    //move to chosen center/pivot
				                    destRect = destRect.Value.RePositionOnPivot(pRules[j].blitRectCenter, brule.positionAnchorPivot);

				                    BlitInstanceData data = new BlitInstanceData(
				                    	go,
				                    	pRules[j].blitInstance.destMaterialIdx, pRules[j].blitInstance.destMaterialTextureName, brule.renderTextureMinSquare, brule.renderTextureGeneratorGroupId, 
				                        ((Rect?)destRect),
	                                    srcRect, 
				                        brule.blitMaterial, brule.blitTexture, brule.tint, brule.specular, brule.customParameters,
				                        (brule.blitPriority < 1), //there is an overwrite only if rule priority is 0 since we covered all the potential clash situations
				                        (brule.writeText) ? brule.writeInstanceRef : (int?)null, //written instance out?
				                        brule.textPosition, brule.textDefinition, ref brule);

				                    BlitInstance( data );
	        					}
	        				}
	                    }
	                }
	            }
	        }

	        if(delayed)
				sw.Stop();

	        // Only delayed walks measure time; past 10 ms the wait is set and the stopwatch reset,
	        // and the positive timeToWait ends the loop after this rule.
	        if(delayed && sw.ElapsedMilliseconds > 10)
	        {
	        	timeToWait = (float)sw.ElapsedMilliseconds / 1000f + 0.166f;
	        	sw.Reset();
	        }

        	blitsToBeAddedIdx++;
        	if (blitsToBeAddedIdx >= blitsToBeAdded.Count)                                  //cleanup
	        {
				CheckRuntimeMaterialSharingObjects();     //update runtime sharing objects

	            blitsToBeAddedIdx = 0;
	            blitsToBeAdded.Clear();
				timeToWait = 0f;

				break;
	        } 
    	}
	}

    /// <summary>
    /// Draws one rule instance onto the render texture in the target material slot. If the slot
    /// holds a plain texture or nothing, a render texture is generated, installed on the material,
    /// recorded for later release and drawn with discardPrevious forced so the blit becomes its
    /// first content. Then the blit texture is drawn through the blit material, text is rendered if
    /// the rule writes any, and the material sharer is notified only when a render texture was
    /// created.
    /// </summary>
    private void BlitInstance(BlitInstanceData data)
    {
    	if(data.go == null)
			return;

        Renderer rend = data.go.GetComponent<Renderer>();
        if (rend == null)
            return;

        if (rend.materials == null || rend.materials.Length <= data.destMaterialIdx)
			return;

        //retrieve the original render texture or diffuse texture (minimum requirement for being able to blit, no opacity support in this system yet with the shaders available atm)
        RenderTexture rendTexToBlitOn = null;

        //might be a regular diffuse texture if the setup is not right, or a render texture, we make it a render texture here if it is the first time the texture is blitted on (take this occasion to make it bigger if set in rule)
        Texture previousTexture = rend.materials[data.destMaterialIdx].GetTexture(data.destMaterialTextureName);
        if(previousTexture != null)
        	rendTexToBlitOn = previousTexture as RenderTexture;

        bool newRenderTexture = false;
        if (rendTexToBlitOn == null) //create a render texture out of that diffuse
        {
            // Size comes from the blit texture, else the previous texture, else
            // renderTextureMinSquare; the minimum wins only when it exceeds both sides: a 256 by
            // 128 source with minimum 512 gives 512 by 512, with minimum 200 it stays 256 by 128.
            // Only the width is handed to the generator.
            Texture sizeSource = (data.blitTexture != null) ? (Texture)data.blitTexture : previousTexture;
            int imgWidth = (sizeSource != null) ? sizeSource.width : data.renderTextureMinSquare;
            int imgHeight = (sizeSource != null) ? sizeSource.height : data.renderTextureMinSquare;
            if (data.renderTextureMinSquare > imgWidth && data.renderTextureMinSquare > imgHeight)
                imgWidth = imgHeight = data.renderTextureMinSquare;

            int generatorGroupId = System.Math.Min(System.Math.Max(data.renderTextureGeneratorGroupId, 0), this.renderTextureGeneratorGroups.Count - 1);

            rendTexToBlitOn = Manager<RenderTextureGenerator>.Get().GenerateRenderTexture(imgWidth, this.renderTextureGeneratorGroups[generatorGroupId]);
            newRenderTexture = true;

            if (sizeSource != null)
                rendTexToBlitOn.wrapMode = sizeSource.wrapMode;
            rendTexToBlitOn.useMipMap = true;
            rendTexToBlitOn.autoGenerateMips = true;
            rendTexToBlitOn.anisoLevel = 2;

            rend.materials[data.destMaterialIdx].SetTexture(data.destMaterialTextureName, rendTexToBlitOn);

            //Book keeping its instantiation
            if(!instantiatedRenderTextures.ContainsKey(rend))
            {
                instantiatedRenderTextures.Add(rend, new Dictionary<int, List<string>>());
            }
            if (!instantiatedRenderTextures[rend].ContainsKey(data.destMaterialIdx))
            {
                instantiatedRenderTextures[rend].Add(data.destMaterialIdx, new List<string>());
            }
            instantiatedRenderTextures[rend][data.destMaterialIdx].Add(data.destMaterialTextureName);
			
            // A new render texture's contents are undefined, so they are discarded and the first
            // blit has to overwrite.
            rendTexToBlitOn.DiscardContents();

            data.discardPrevious = true;
        }

        //blit
        if (data.blitTexture != null)
        {
            // The blit material is configured per call with tint, specular and custom parameters,
            // so values set for one rule remain on it for the next; parameters a rule does not
            // list keep whatever the last rule set.
            if (data.blitMaterial != null)
            {
	            //default color tint functionnality
	            data.blitMaterial.SetColor("_Color", data.tint);
	            data.blitMaterial.SetColor("_SpecularColor", data.specular);

                //custom parameters
                if (data.customParameters != null)
                {
                    for(int i = 0; i < data.customParameters.Count; i++)
                    {
                        if (data.customParameters[i].type == CharacterCustomizationModelSO.BlitRule.ParameterType.Color)
                            data.blitMaterial.SetColor(data.customParameters[i].name, data.customParameters[i].myColor);
                        else if (data.customParameters[i].type == CharacterCustomizationModelSO.BlitRule.ParameterType.Float)
                            data.blitMaterial.SetFloat(data.customParameters[i].name, data.customParameters[i].myFloat);
                        else if (data.customParameters[i].type == CharacterCustomizationModelSO.BlitRule.ParameterType.Int)
                            data.blitMaterial.SetInt(data.customParameters[i].name, data.customParameters[i].myInt);
                        else if (data.customParameters[i].type == CharacterCustomizationModelSO.BlitRule.ParameterType.Texture)
                            data.blitMaterial.SetTexture(data.customParameters[i].name, data.customParameters[i].myTexture);
                    }
                }
            }

            // Without a blit texture nothing is drawn here, even when a material is set.
            TextureBlitter.Blit(rendTexToBlitOn, data.blitTexture, data.destRect, data.srcRect, data.blitMaterial, data.discardPrevious);
        }

        //write text
        if(textToTextureUtility != null && data.refWriteInstance != null)
        {
        	// Text is written only when the index lies within writeInstances; it is uppercased and
        	// drawn onto the same render texture, on top of the blit.
        	if(data.refWriteInstance >= 0 && (writeInstances) != null && (writeInstances.Count > data.refWriteInstance) )
        	{
        		TextToTexture.Request request = new TextToTexture.Request();
        		request.renderTexture = rendTexToBlitOn;
        		request.text = writeInstances[data.refWriteInstance.Value].ToUpper();
        		request.textPosition = data.textPosition;
        		request.textDefinition = data.textDefinition;

        		textToTextureUtility.RenderText(request);
        	}
        }

        //little update to material change if we created a render texture instead of using the default one
        if(newRenderTexture)
        {
	        MaterialSharer shareScript = rend.GetComponent<MaterialSharer>();
			if(shareScript != null)
				shareScript.OnMaterialChanged();
        }
    }

    /// <summary>
    /// Erases drawn content by discarding the render texture in that slot; a plain texture means
    /// nothing was drawn, so it is left. The render texture stays on the material, ready for the
    /// next blit.
    /// </summary>
    private void UnblitInstance(GameObject go, int destMaterialIdx, string destMaterialTextureName)
    {
    	if(go == null)
			return;

        Renderer rend = go.GetComponent<Renderer>();
        if (rend == null)
            return;

        if (rend.materials == null || rend.materials.Length <= destMaterialIdx)
			return;

        Texture texAux = rend.materials[destMaterialIdx].GetTexture(destMaterialTextureName);
        if(texAux == null)
        	return;

        RenderTexture decayingRendTexAux = texAux as RenderTexture;
        if(decayingRendTexAux == null) //not a render texture, nothing was blitted on it
			return;

		decayingRendTexAux.DiscardContents();
    }

    /// <summary>
    /// Opens a session: weather is reset and the equipped items, blit rules and anchor rules are
    /// snapshotted. FinalizeSession and UpdateBlitsPreparation compare against these snapshots, so
    /// changes made before this call do not show up in the diff.
    /// </summary>
    private void InitializeSession()
    {
    	WeatherManager.Instance.ResetWeather(true);
        SaveEquippedItems();
        SaveEnabledBlitRules();
        SaveEnabledPositionAnchorRules();
    }

    /// <summary>
    /// Closes a session in a fixed order: exclusions and needs, then alternatives, which test
    /// whether condition objects are active, then kit and type fallbacks, which may equip more and
    /// so re-run the need pass, then blit queueing, the asset unload check and weather setup.
    /// changedWriteInstancesBefore marks every string index changed for callers that replaced
    /// writeInstances within the session.
    /// </summary>
    private void FinalizeSession(bool equipFallbacksIfNeeded = true, bool updateBlits = true, bool updateBlitsImmediately = false, bool changedWriteInstancesBefore = false)
    {
    	CheckNeededAndExcludedGOs();
        CheckAlternativeGOToUse();

        if(EnableTempFallbacks)
			EvaluateTempFallbacksForOfficialKits();

        //tie back loose ends caused by unequipping an item without replacing it : TO BE USED WITH CAUTION!
        //A. Bra and Panty types and A. Bra Panty fit the bill
        if (equipFallbacksIfNeeded && CheckTypesFallbacks())
        {
        	//just in case we need to re-need all the game objects that were needed by equipping the fallbacks
        	CheckNeededAndExcludedGOs();
        }

        if (updateBlits)
        {
            if(changedWriteInstancesBefore)
            {
                List<int> values2 = new List<int>();
                // writeInstances must be non-null whenever changedWriteInstancesBefore is true.
                for(int i = 0; i < this.writeInstances.Count; i++)
                     values2.Add(i);

                UpdateBlitsPreparation(values2, updateBlitsImmediately);
            } else
                 UpdateBlitsPreparation(null, updateBlitsImmediately);
        }

        //check if we need to unload ressources because of the amount of material instances generated
        if (MATERIAL_INST > MATERIAL_INST_MAX)
        {
            // The counter resets before the request, so the next request needs another six
            // material swaps.
            MATERIAL_INST = 0;
            Manager<ResourcesUnloaderManager>.Get().RequestUnloadUnusedAssets();
        }

		WeatherManager.Instance.SetupAutoConfigurableCharacters(true);
    }

    /// <summary>
    /// Three passes. For items unequipped since the snapshot, each object they excluded is
    /// reactivated when it is the main object of a still equipped item. Then exclusions are rebuilt
    /// per equipped item from its chosen alternative, deactivating those objects. Last, the needed
    /// objects of each chosen alternative are activated and flagged for redrawing, and objects of
    /// unchosen alternatives are deactivated unless an earlier item needed them in this pass.
    /// </summary>
    private void CheckNeededAndExcludedGOs()
    {
        //check if some GOs were masked and now should be enabled
        for (int i = 0; i < lastEquippedItems.Count; i++)
        {
            if (!equippedItems.Contains(lastEquippedItems[i])) //item(s) got unequipped
            {
                if (equippedItemsExcludedObjects.ContainsKey(lastEquippedItems[i]))
                {
                    for(int j = 0; j < equippedItemsExcludedObjects[lastEquippedItems[i]].Count; j++)
                    {
                        //we need to make sure the object is not masked by a still equipped item ...
                        for (int k = 0; k < equippedItems.Count; k++)
                        {
                            CustomizationItemData item = myManager.GetCustomizationItem(equippedItems[k]);
                            if (modelDataToInGameReferences.ContainsKey(item.model))
                            {
                                CharacterCustomizationModelInGame modelInGame = modelDataToInGameReferences[item.model];

                                if (modelInGame.GO != null)
                                {
                                    if (modelInGame.GO == equippedItemsExcludedObjects[lastEquippedItems[i]][j])
                                        modelInGame.GO.SetActive(true);
                                }
                            }
                        }
                    }
                }
            }
        }

        equippedItemsExcludedObjects.Clear();
        for (int i = 0; i < equippedItems.Count; i++)
        {
            CustomizationItemData item = myManager.GetCustomizationItem(equippedItems[i]);
            // Add throws on a repeated key; equippedItems holds each id once because EquipInternal
            // refuses already equipped items.
            equippedItemsExcludedObjects.Add(equippedItems[i], new List<GameObject>());

            //check if there are exclusions in the item
            if(item != null && item.model != null && item.model.excludedObjects != null && item.model.excludedObjects.Count > 0)
            {
                // The indexer needs a mapped model, which holds for every equipped item since
                // EquipModel succeeded for it.
                CharacterCustomizationModelInGame modelInGame = modelDataToInGameReferences[item.model];

                CharacterCustomizationModelSO.GOAlternatives conditionToApply = null;
                // The first entry is the default and its own matches are never counted; a later
                // entry takes over only when its count of equipped listed items plus equipped
                // listed types is strictly greater than the best so far, which starts at 0.
                // Entries with 0, 2 and 2 matches choose index 1. A later entry with a null
                // equippedItems list is never chosen.
                int maxStack = 0;
                int maxStackIdx = -1;
                for(int i1 = 0; i1 < item.model.excludedObjects.Count; i1++)
                {
                    if(conditionToApply == null)
                    {
                        conditionToApply = item.model.excludedObjects[i1];
                        maxStackIdx = i1;
                    }
                    else
                    {
                        if (item.model.excludedObjects[i1].equippedItems != null)
                        {
                            int currentStack = 0;
                            for (int j = 0; j < item.model.excludedObjects[i1].equippedItems.Count; j++)
                            {
                                if (IsEquipped(item.model.excludedObjects[i1].equippedItems[j])) 
                                    currentStack++;
                            }
                            // equippedTypes is read whenever equippedItems is non-null, so both
                            // lists must exist together.
                            for (int j = 0; j < item.model.excludedObjects[i1].equippedTypes.Count; j++)
                            {
                                if (IsTypeEquipped(item.model.excludedObjects[i1].equippedTypes[j])) 
                                    currentStack++;
                            }
                            if (currentStack > maxStack)
                            {
                                conditionToApply = item.model.excludedObjects[i1];
                                maxStack = currentStack;
                                maxStackIdx = i1;
                            }
                        }
                    }
                }

                if(modelInGame.excludedGOs[maxStackIdx] != null)
                {
                    for (int j = 0; j < modelInGame.excludedGOs[maxStackIdx].Count; j++)
                    {
                        if (modelInGame.excludedGOs[maxStackIdx][j] != null)
                        {
                            equippedItemsExcludedObjects[equippedItems[i]].Add(modelInGame.excludedGOs[maxStackIdx][j]);
                            modelInGame.excludedGOs[maxStackIdx][j].SetActive(false);
                        }
                    }
                }
            }
        }

        //enable objects that were needed by other equipped objects (for layering)
        List<GameObject> neededThisTime = new List<GameObject>();
        // Shared across items so an object needed by one item is not switched off when a later
        // item's unchosen alternative lists it.
        for (int i = 0; i < equippedItems.Count; i++)
        {
            CustomizationItemData item = myManager.GetCustomizationItem(equippedItems[i]);

            //check if there are needed objects in the item
            if (item != null && item.model != null && item.model.neededObjects != null && item.model.neededObjects.Count > 0)
            {
                CharacterCustomizationModelInGame modelInGame = modelDataToInGameReferences[item.model];

                //pick the alternative that matches the most equipped items and types
                CharacterCustomizationModelSO.GOAlternatives conditionToApply = null;
                int maxStack = 0;
                int maxStackIdx = -1;
                for (int i1 = 0; i1 < item.model.neededObjects.Count; i1++)
                {
                    if (conditionToApply == null)
                    {
                        conditionToApply = item.model.neededObjects[i1];
                        maxStackIdx = i1;
                    }
                    else
                    {
                        if (item.model.neededObjects[i1].equippedItems != null)
                        {
                            int currentStack = 0;
                            for (int j = 0; j < item.model.neededObjects[i1].equippedItems.Count; j++)
                            {
                                if (IsEquipped(item.model.neededObjects[i1].equippedItems[j]))
                                    currentStack++;
                            }
                            for (int j = 0; j < item.model.neededObjects[i1].equippedTypes.Count; j++)
                            {
                                if (IsTypeEquipped(item.model.neededObjects[i1].equippedTypes[j]))
                                    currentStack++;
                            }
                            if (currentStack > maxStack)
                            {
                                conditionToApply = item.model.neededObjects[i1];
                                maxStack = currentStack;
                                maxStackIdx = i1;
                            }
                        }
                    }
                }

                //cleanup and disable unwanted alternatives
                for (int j = 0; j < item.model.neededObjects.Count; j++)
                {
                    if (item.model.neededObjects[j] != conditionToApply && modelInGame.neededGOs[j] != null) //skip the one we need to use and skip the null ones, and of course the needed item if needed elsewhere
                        for (int j1 = 0; j1 < modelInGame.neededGOs[j].Count; j1++)
                        {
                            if(modelInGame.neededGOs[j][j1] != null && !neededThisTime.Contains(modelInGame.neededGOs[j][j1]))
                                modelInGame.neededGOs[j][j1].SetActive(false);
                        }
                }

                //enable only what is needed
                if (modelInGame.neededGOs[maxStackIdx] != null)
                {
                    for (int j = 0; j < modelInGame.neededGOs[maxStackIdx].Count; j++)
                    {
                        if (modelInGame.neededGOs[maxStackIdx][j] != null)
                        {
                            modelInGame.neededGOs[maxStackIdx][j].SetActive(true);
                            // Null flags every rule drawing on this object, matched by name, since
                            // reactivation may have exposed a material whose blits need redrawing.
                            CheckBlitClashesWithModifiedMaterials(modelInGame.neededGOs[maxStackIdx][j].name, null);

                            if (!neededThisTime.Contains(modelInGame.neededGOs[maxStackIdx][j]))
                                neededThisTime.Add(modelInGame.neededGOs[maxStackIdx][j]);
                        }
                    }
                }
            }
            
        }
    }

    //Determine what object must be equipped from polymorphism
    private void CheckAlternativeGOToUse()
    {
        // For each equipped item with alternatives, an alternative object whose conditions hold is
        // activated and gets the model's appearances; the others are deactivated unless an earlier
        // alternative of the same item with the same object already activated it. The conditions
        // read which objects are active, so this runs after CheckNeededAndExcludedGOs.
        for (int i = 0; i < equippedItems.Count; i++)
        {
            CustomizationItemData item = myManager.GetCustomizationItem(equippedItems[i]);

            //check if there are alternatives in the item
            if (item != null && item.model != null && item.model.alternativeGOs != null && item.model.alternativeGOs.Count > 0)
            {
                CharacterCustomizationModelInGame modelInGame = modelDataToInGameReferences[item.model];

                List<GameObject> alreadyChecked = new List<GameObject>();
                for (int j = 0; j < modelInGame.alternativeGO.Count; j++)
                {
                    //skip the null ones, and the ones that were already checked/used by another loop
                    if (modelInGame.alternativeGO[j].GO != null && modelInGame.alternativeGO[j].conditions != null)
                    {
                        //if conditions are verified, enable this alternative game object
                        if (AlternativeObjectConditionVerified(modelInGame.alternativeGO[j].conditionsAreInOR, modelInGame.alternativeGO[j].conditions))
                        {
                            modelInGame.alternativeGO[j].GO.SetActive(true);

							if(item.model.AppearancesList != null && item.model.AppearancesList.Count > 0)
							{
								Renderer rend = modelInGame.alternativeGO[j].GO.GetComponent<Renderer>();
								if(rend == null)
									rend = modelInGame.alternativeGO[j].GO.GetComponentInChildren<Renderer>();

								List<int> modifiedMaterials = ApplyAppearances(rend, item.model.AppearancesList, item.model);
								CheckBlitClashesWithModifiedMaterials(modelInGame.alternativeGO[j].GO.name, modifiedMaterials);
							}

                            if (!alreadyChecked.Contains(modelInGame.alternativeGO[j].GO))
                                alreadyChecked.Add(modelInGame.alternativeGO[j].GO);
                        }
                        else if (!alreadyChecked.Contains(modelInGame.alternativeGO[j].GO))
                            modelInGame.alternativeGO[j].GO.SetActive(false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// For each equipped official kit item, records as its type's fallback the first item of that
    /// type in the session snapshot that is not part of a kit; an equipped non-kit item clears its
    /// type's record. If a normal shirt was worn and a kit shirt of the same type is equipped, the
    /// normal shirt becomes the fallback, and CheckTypesFallbacks re-equips it once that type is
    /// empty.
    /// </summary>
    private void EvaluateTempFallbacksForOfficialKits()
    {
		for (int i = 0; i < equippedItems.Count; i++)
        {
            CustomizationItemData item = myManager.GetCustomizationItem(equippedItems[i]);

            if (item != null && item.model != null)
            {
            	//store fallback for type
                if(item.model.HasOfficialKit())
                {
                	for(int j = 0; j < lastEquippedItems.Count; j++)
                	{
                		CustomizationItemData item2 = myManager.GetCustomizationItem(lastEquippedItems[j]);
                		if(item2 != null && item2.type == item.type && item2.model != null && !item2.model.HasOfficialKit())
                		{
                			tempFallbacks[item.type] = item2;
                			break;
                		}
                	}
                } else if(tempFallbacks.ContainsKey(item.type))
                	tempFallbacks.Remove(item.type);
            }
        }
    }

    /// <summary>
    /// Any-of returns true at the first active object, all-of fails at the first inactive one; with
    /// an empty list any-of gives false and all-of gives true.
    /// </summary>
    private bool AlternativeObjectConditionVerified(bool or, List<GameObject> conditions)
    {
        if (or)
        {
            for (int k = 0; k < conditions.Count; k++)
            {
                if (conditions[k].activeSelf)
                    return true;
            }
            return false;
        }
        else
        {
            for (int k = 0; k < conditions.Count; k++)
            {
                if (!conditions[k].activeSelf)
                    return false;
            }
            return true;
        }
    }

    /*
    Returns true if an item was equipped to fallback an existing type
    */
    private bool CheckTypesFallbacks()
    {
        //Equip types unequip fallbacks (only two important so far - Bra and Panty)
        List<int> itemTypes = myManager.GetCustomizationItemTypeIds();
        // For each type with an unequipFallback or a temp fallback, equips one when no item of the
        // type is equipped and no equipped item's type excludes the type; the temp fallback takes
        // precedence. The equips run as internal loops inside the current session. Returns true
        // when any fallback was attempted, even if EquipInternal returned false.
        bool fallbackEquipped = false;

        for (int i = 0; i < itemTypes.Count; i++)
        {
            CustomizationItemType itemType = myManager.GetCustomizationItemType(itemTypes[i]);

            if (itemType.itemsWithThisType == null || (itemType.unequipFallback == null && !tempFallbacks.ContainsKey(itemType))) continue;

            bool typeEquipped = false;

            //if we have toggled at least one item of this type, the fallback is useless, skip this iteration
            for (int j = 0; j < itemType.itemsWithThisType.Count; j++)
            {
                if (equippedItems.Contains(itemType.itemsWithThisType[j].id))
                {
                    typeEquipped = true;
                    break;
                }
            }

            //the type is not required, skip this iteration
            if (typeEquipped) continue;

            //the type has no item to toggle, but we must check if another equipped item excludes it
            bool mustNotBeEquippped = false;

            for (int j = 0; j < equippedItems.Count; j++)
            {
                CustomizationItemData item = myManager.GetCustomizationItem(equippedItems[j]);

                // item.type is dereferenced, so every equipped item needs a type here.
                if (item.type.excludedTypes != null && item.type.excludedTypes.Contains(itemType))
                {
                    mustNotBeEquippped = true;
                    break;
                }
            }

            //it is excluded by another equipped item, skip this iteration
            if (mustNotBeEquippped) continue;

            //equip the fallback if types is not required and not excluded
            if(tempFallbacks.ContainsKey(itemType))
            	EquipInternal(tempFallbacks[itemType], null, true);
            else
            	EquipInternal(itemType.unequipFallback, null, true);

            fallbackEquipped = true;
        }

        return fallbackEquipped;
    }

    //update runtime sharing objects
    private void CheckRuntimeMaterialSharingObjects()
    {
        // Copies each material of an equipped item's main object into the same slot of each active
        // sharing object, up to the shorter material count, destroying the instance that was
        // there. It runs once the blit queue empties, so the copies point at the freshly drawn
        // render textures; a sharing object with more slots keeps its extra materials.
        for (int i = 0; i < equippedItems.Count; i++)
        {
            CustomizationItemData item = myManager.GetCustomizationItem(equippedItems[i]);
            // The indexer assumes each equipped item's model is mapped, which EquipModel ensures
            // for ids in equippedItems.
            CharacterCustomizationModelInGame modelInGame = modelDataToInGameReferences[item.model];

            //assuming you have one material per runtime material, we will do an array copy
            if (modelInGame.GO != null)
            {
                if (modelInGame.runtimeMaterialSharingGOs != null && modelInGame.runtimeMaterialSharingGOs.Count > 0)
                {
                    Renderer rend = modelInGame.GO.GetComponent<Renderer>();
                    if (rend == null) continue;

                    Material[] mats = rend.materials;
                    for (int j = 0; j < modelInGame.runtimeMaterialSharingGOs.Count; j++)
                    {
                        if (modelInGame.runtimeMaterialSharingGOs[j] != null && modelInGame.runtimeMaterialSharingGOs[j].activeSelf)
                        {
                            Renderer rend2 = modelInGame.runtimeMaterialSharingGOs[j].GetComponent<Renderer>();
                            if (rend2 == null) continue;

                            Material[] mats2 = rend2.materials;
                            for (int k = 0; k < mats.Length; k++)
                            {
                                if (mats2.Length <= k)
                                    break;

                                //make an instance of the chosen material's material and subpart into the other renderer go
                                if (mats[k] != null)
                                {
                                    if (mats2[k] != null)
                                        Destroy(mats2[k]);

                                    //copy
                                    mats2[k] = new Material(mats[k]);
                                }
                            }

                            rend2.materials = mats2;
                        }
                    }
                }
            }
        }
    }

    public List<WeatherAffectedMaterialData> GetWeatherAffectedMaterials()
    {
        return currentlyEquippedWeatherAffectdMaterials;
    }

    //little class that we use for saving/restoring a temporary state
    private class SavedState
	{
		/// <summary>
		/// Filled only by SaveTempState, which always creates both lists together.
		/// </summary>
		public List<int> equippedItems;
		public List<string> writeInstances;

		public SavedState()
		{}
	}


    /// <summary>
    /// One weather-affected material slot, identified by renderer and material index, with the
    /// requesting models acting as a reference list; the entry lives while at least one requestor
    /// remains. Its weather settings come either from a default category name or from custom
    /// variations.
    /// </summary>
    public class WeatherAffectedMaterialData
    {
        //Who requested this to be a weather affected mat?
        public List<CharacterCustomizationModelSO> requestors;

        public Renderer renderer;
        public int materialIdx;

        //in this case, the residing texture doesn't matter as much as we will not support multiple different texture for weather in this uniquely instanced material system
        public WeatherManager.WeatherType currentType;

        //use the weather settings of the regular weather settings
        public string defaultWeatherVariationsCategory;

        //use custom weather settings for fine look tuning in a character-specific basis (does not work for badges for example)
        public List<WeatherManager.MaterialVariation> customWeatherVariations;

        //default material values to restore when the weather changes
        public List<WeatherManager.MaterialParam> defaultMaterialParams;

        public WeatherAffectedMaterialData()
        {
            requestors = new List<CharacterCustomizationModelSO>();
            this.currentType = WeatherManager.WeatherType.Sunny;
            defaultWeatherVariationsCategory = null;
            customWeatherVariations = null;
        }

        public WeatherAffectedMaterialData(CharacterCustomizationModelSO requestor, Renderer renderer, int materialIdx)
        {
            requestors = new List<CharacterCustomizationModelSO>();
            requestors.Add(requestor);

            this.renderer = renderer;
            this.materialIdx = materialIdx;
            this.currentType = WeatherManager.WeatherType.Sunny;
            defaultWeatherVariationsCategory = null;
            customWeatherVariations = null;
        }

        /// <summary>
        /// Returns the params of the first custom variation for that weather, or null when there
        /// are no custom variations or none matches; the default category is not consulted here.
        /// </summary>
        public List<WeatherManager.MaterialParam> GetParamsForWeather(WeatherManager.WeatherType weather)
        {
            if (customWeatherVariations == null)
                return null;

            foreach (WeatherManager.MaterialVariation variation in customWeatherVariations)
                if (variation.weatherType == weather)
                    return variation.materialParams;

            return null;
        }

        /// <summary>
        /// Float and ShaderWithTexture entries match on type alone, whatever paramId is asked for;
        /// other types need both type and id to be equal. With a single Float default stored,
        /// asking for Float with any id returns true.
        /// </summary>
        public bool HasDefaultParam(WeatherManager.ParamType paramType, string paramId)
        {
            if (defaultMaterialParams == null)
                return false;

            foreach (WeatherManager.MaterialParam param in defaultMaterialParams)
            {
                if (param.paramType == WeatherManager.ParamType.Float && paramType == param.paramType)
                    return true;
                else if (param.paramType == WeatherManager.ParamType.ShaderWithTexture && param.paramType == paramType)
                    return true;
                else if (param.paramType == paramType && param.paramId == paramId)
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Ignores duplicates, so one model counts once however many of its appearances share this
        /// slot.
        /// </summary>
        public void AddRequestor(CharacterCustomizationModelSO requestor)
        {
            if (requestors.Contains(requestor))
                return;

            requestors.Add(requestor);
        }

        public bool HasRequestor(CharacterCustomizationModelSO requestor)
        {
            return requestors.Contains(requestor);
        }

        public void RemoveRequestor(CharacterCustomizationModelSO requestor)
        {
            if (!requestors.Contains(requestor))
                return;

            requestors.Remove(requestor);
        }

        public bool HasRequestors()
        {
            return requestors.Count > 0;
        }
    }

    /// <summary>
    /// Arguments for one BlitInstance call, built anew for each target object in UpdateBlits so
    /// instances of one rule can differ in destination rect and material slot.
    /// </summary>
    private class BlitInstanceData
    {
        //reference datas
        public GameObject go;
        public int destMaterialIdx;
        public string destMaterialTextureName;

        //render texture params
        public int renderTextureMinSquare;
        public int renderTextureGeneratorGroupId;

        //blit params
        public Rect? destRect;
        public Rect? srcRect;
        public Material blitMaterial;
        public Texture2D blitTexture; //rule base
        public Color tint;
        public Color specular;
        public List<CharacterCustomizationModelSO.BlitRule.CustomParameter> customParameters;
        public bool discardPrevious;

        //write text params
        public int? refWriteInstance;                                       //if not null, it means we have a reference to a written instance to write in the renderer
        public TextToTexture.TextRenderPosition textPosition;               //in what fraction of the target texture we should be writeing the text?
        public TextToTexture.TextRenderDefinition textDefinition;           //in what mode should we write the text?

        //reference to the rule we will do some work on for Just-In-Time blitting
        CharacterCustomizationModelSO.BlitRule blitRule;

        public BlitInstanceData(GameObject go, int destMaterialIdx, string destMaterialTextureName, int renderTextureMinSquare, int renderTextureGeneratorGroupId, Rect? destRect, Rect? srcRect, Material blitMaterial, Texture2D blitTexture, Color tint, Color specular, List<CharacterCustomizationModelSO.BlitRule.CustomParameter> customParameters, bool discardPrevious, int? refWriteInstance, TextToTexture.TextRenderPosition textPosition, TextToTexture.TextRenderDefinition textDefinition, ref CharacterCustomizationModelSO.BlitRule blitRule)
        {
            //reference datas
            this.go = go;
            this.destMaterialIdx = destMaterialIdx;
            this.destMaterialTextureName = destMaterialTextureName;

            //render texture params
            this.renderTextureMinSquare = renderTextureMinSquare;
            this.renderTextureGeneratorGroupId = renderTextureGeneratorGroupId;

            //blit params
            this.destRect = destRect;
            this.srcRect = srcRect;
            this.blitMaterial = blitMaterial;
            this.blitTexture = blitTexture;
            this.tint = tint;
            this.specular = specular;
            this.customParameters = customParameters;
            this.discardPrevious = discardPrevious;

            //write text params
            this.refWriteInstance = refWriteInstance;
            this.textPosition = textPosition;
            this.textDefinition = textDefinition;

            //keep reference to the blit rule to fetch the updated blittexture later (after all edits and deletes are done)
            this.blitRule = blitRule;
        }

        /// <summary>
        /// Takes blitTexture from the stored rule when the rule has one, otherwise keeps the value
        /// copied at construction.
        /// </summary>
        public void RestoreBlitTexture()
        {
            if (this.blitRule != null && this.blitRule.blitTexture != null)
                this.blitTexture = this.blitRule.blitTexture;
        }
    }
}
