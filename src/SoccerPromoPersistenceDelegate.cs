/*
 * Stores the promo system's state string and its pending popup actions in PersistentData. The
 * state lives under mcppd_ plus the promo system id. Pending action ids are kept as one
 * comma-separated list, and each action's fields sit under keys built from pa_, the action id and
 * a field suffix. PersistAction, EraseAction and ClearAll write through to storage with Save, and
 * RetrieveActions rebuilds actions from the stored fields.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using CyveNix.FoundationData;
using DALTETEC.Core;
using static CyveNix.FoundationData.PromoDefinition;

public class SoccerPromoPersistenceDelegate : CyveNix.Components.PromoPersistenceDelegate
{
	private const string key_mc_promo_persistent_data = "mcppd_";
	/// <summary>
	/// This key and the per-action keys do not include promoSystemId, so every instance of this
	/// delegate reads and writes the same pending list.
	/// </summary>
	private const string key_pending_productids_csv = "ppidscsv";
	
	private string promoSystemId;
	
	private const string key_action_PrefixHeader = "pa_";
	private const string key_action_promoId = "_apid_";
	private const string key_action_type = "_at_";
	private const string key_action_parameter = "_ap_";
	private const string key_action_successEvents = "_ase_";
	private const string key_action_failureEvents = "_afe_";
	
	//-----------------------------------------------------------------------------
	public SoccerPromoPersistenceDelegate(string promoSystemId)
	{
		this.promoSystemId = promoSystemId;
	}

	public override void PersistState(string stateStr)
	{
		// Calling Save straight after the write commits the state at once rather than waiting for
		// another Save call.
		PersistentData.Implementation.SetString(GetPromoDataKey(promoSystemId), stateStr);

		PersistentData.Implementation.Save();
	}

	public override string RetrieveSavedState()
	{
		return PersistentData.Implementation.GetString(GetPromoDataKey(promoSystemId), string.Empty);
	}
	
	/// <summary>
	/// Persists the promotion action and adds its ID to the pending action IDs.
	/// </summary>
	/// <param name='promoAction'>Promotion action.</param>
	public override void PersistAction(PopupAction promoAction)
	{
		// The list is read fresh from storage on every call; no copy is kept in memory between
		// calls.
		List<string> promoActionIds = ParseCsvString(PersistentData.Implementation.GetString(key_pending_productids_csv, string.Empty));
		
		//Add id to ids
		if(!promoActionIds.Contains(promoAction.Id))
		{
			promoActionIds.Add(promoAction.Id);
			
			PersistentData.Implementation.SetString(key_pending_productids_csv, BuildCsvString(promoActionIds));
		}
		
		//Save action
		SaveAction(promoAction);
		
		//Save stuff
		PersistentData.Implementation.Save();
	}
	
	public override List<PopupAction> RetrieveActions()
	{
		//Retrieve Action ids
		List<string> promoActionIds = ParseCsvString(PersistentData.Implementation.GetString(key_pending_productids_csv, string.Empty));
		
		//Get each action
		List<PopupAction> actions = new List<PopupAction>();
		foreach(string actionId in promoActionIds)
		{
			// Ids without stored fields still produce an action, because LoadAction fills missing
			// fields with empty strings and empty event lists.
			PopupAction action = LoadAction(actionId);
			
			if(action != null)
			{
				actions.Add(action);
			}
		}
		
		return actions;
	}

	public override void EraseAction(PopupAction action)
	{
		//Erase Action ids reference
		List<string> promoActionIds = ParseCsvString(PersistentData.Implementation.GetString(key_pending_productids_csv, string.Empty));
		
		if(promoActionIds.Contains(action.Id))
		{
			promoActionIds.Remove(action.Id);
			
			PersistentData.Implementation.SetString(key_pending_productids_csv, BuildCsvString(promoActionIds));
		}
		
		//Erase actual action
		DeleteSavedAction(action);
		
		//Save
		PersistentData.Implementation.Save();
	}
	
	//-----------------------------------------------------------------------------
	// HELPER METHODS
	//-----------------------------------------------------------------------------
	private string GetPromoDataKey(string promoSystemId)
	{
		return key_mc_promo_persistent_data + promoSystemId;
	}
	
	//----
	// COMMA SEPARATED VALUES (CSV) STRING HELPERS
	//----
	//Parse
	private static List<string> ParseCsvString(string csvString)
	{
		if (string.IsNullOrEmpty(csvString))
		{
			return new List<string>();
		}
		
		// e.g. a,b,c becomes three entries; an empty or null string becomes an empty list rather
		// than a list with one empty entry.
		return new List<string>(csvString.Split(','));
	}
	
	//Build
	private static string BuildActionIdsCSV(List<PopupAction> actions)
	{
		if(actions == null)
		{
			return string.Empty;
		}
		
		string csv = string.Empty;
		
		foreach(PopupAction action in actions)
		{
			csv += action.Id + ",";
		}
		
		return csv.TrimEnd(',');
	}
	
	private static string BuildCsvString(List<string> values)
	{
		string csv = string.Empty;
		
		foreach(string action in values)
		{
			csv += action + ",";
		}
		
		// The trailing comma is trimmed, so [a, b] becomes a,b and an empty list becomes an empty
		// string, which ParseCsvString reads back as an empty list.
		return csv.TrimEnd(',');
	}

	
	//----
	// PROMO ACTION PERSISTENCE
	//----
	//Load
	private static PopupAction LoadAction(string actionId)
	{
		string promoActionKeyPrefix = key_action_PrefixHeader + actionId;
		
		IPersistentData persistenceImpl = PersistentData.Implementation;
		
		string promoId = persistenceImpl.GetString(promoActionKeyPrefix + key_action_promoId, string.Empty);
		string type = persistenceImpl.GetString(promoActionKeyPrefix + key_action_type, string.Empty);
		string parameter = persistenceImpl.GetString(promoActionKeyPrefix + key_action_parameter, string.Empty);
		List<string> successEvents = ParseCsvString(persistenceImpl.GetString(promoActionKeyPrefix + key_action_successEvents, string.Empty));
		List<string> failureEvents = ParseCsvString(persistenceImpl.GetString(promoActionKeyPrefix + key_action_failureEvents, string.Empty));
		
		// Type and parameter are captured in closures, so the action returns the values read at
		// load time; e.g. action id 42 reads its type from pa_42_at_.
		PopupAction action = new PopupAction(promoId, actionId, () => { return type; }, () => { return parameter; });
		action.SetSuccessEventsGetter(() => { return successEvents; });
		action.SetFailureEventsGetter(() => { return failureEvents; });
		
		return action;
	}
	
	//Save
	private static void SaveAction(PopupAction action)
	{
		string promoActionKeyPrefix = key_action_PrefixHeader + action.Id;
		
		IPersistentData persistenceImpl = PersistentData.Implementation;
		
		persistenceImpl.SetString(promoActionKeyPrefix + key_action_promoId, action.PromoId);
		persistenceImpl.SetString(promoActionKeyPrefix + key_action_type, action.Type);
		persistenceImpl.SetString(promoActionKeyPrefix + key_action_parameter, action.Parameter);
		// Event lists are stored as CSV so they round-trip through ParseCsvString in LoadAction.
		persistenceImpl.SetString(promoActionKeyPrefix + key_action_successEvents, BuildCsvString(action.SuccessEvents));
		persistenceImpl.SetString(promoActionKeyPrefix + key_action_failureEvents, BuildCsvString(action.FailureEvents));
	}
	
	//Delete
	private static void DeleteSavedAction(PopupAction action)
	{
		string promoActionKeyPrefix = key_action_PrefixHeader + action.Id;
		
		IPersistentData persistenceImpl = PersistentData.Implementation;
		
		// Deletes the same five keys that SaveAction writes; EraseAction updates the pending id
		// list separately.
		persistenceImpl.DeleteKey(promoActionKeyPrefix + key_action_promoId);
		persistenceImpl.DeleteKey(promoActionKeyPrefix + key_action_type);
		persistenceImpl.DeleteKey(promoActionKeyPrefix + key_action_parameter);
		persistenceImpl.DeleteKey(promoActionKeyPrefix + key_action_successEvents);
		persistenceImpl.DeleteKey(promoActionKeyPrefix + key_action_failureEvents);
	}

	protected override void ClearAll()
	{
		//Delete whole promo data
		PersistentData.Implementation.DeleteKey(GetPromoDataKey(promoSystemId));
		
		//Delete actions
		List<PopupAction> pendingActions = RetrieveActions();
		foreach(PopupAction action in pendingActions)
		{
			EraseAction(action);
		}
		
		//Delete ids of promo actions
		PersistentData.Implementation.DeleteKey(key_pending_productids_csv);
		
		//Save
		PersistentData.Implementation.Save();
	}
}
