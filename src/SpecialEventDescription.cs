/*
 * Describes one special event's configuration: identifiers, cup, lives, ordered stages, ticket
 * product, notification timing and start date. Its methods look up stages by id or by list index,
 * read the ticket cost from configuration, and compare the start date against the player's server
 * time.
 */
using System;
using System.Collections.Generic;
using System.Text;

using ListExtensionsUnity = global::ListExtensions;

public class SpecialEventDescription {

	public int id;
	public string nameId;
	public string otherNameId;
	public string assetBundlePackageName;
	
	public string cupTypeName;
	public string cupVariantName;

	public int myCupItemId;
	public int numberOfLifes;
	public List<SpecialEventStageDescription> stages;
	public string ticketProductId;
	public string startPushTextId;
	public string endPushTextId;
	public string afterEndPushTextId;

	public string enterPopupDescription;
	public string customEnterLabel;
	public string customEventTag;
	public string customEventTagFallback;
	public int minEntryLevel;

	public Nullable<DateTime> startNotifCustomDate;
	public string startNotifTime;
	public Nullable<DateTime> startDate;
	public int hoursBeforeBotCanDisplayCup;
	public int startNotifMaxDelaySec;
	public int beforeEndNotifHours;
	public int beforeEndMaxPrevSecs;
	public int afterEndNotifHours;
	public int afterEndDelaySecs;

	public string scoreboardId;
	public bool isEndless;
	public bool hasFixedLength;

	public SpecialEventStageDescription GetStageById(int stageId) {
		for (int i = 0; i < stages.Count; ++i) {
			if (stages[i].stageId == stageId)
				return stages[i];
		}

		// When no stage matches, a placeholder is built whose stagePosition equals the stage
		// count, so it sorts after every real stage. With three stages, an unknown id 7 gives a
		// stage at position 3 with otherwise default fields, while id 0 yields null instead.
		SpecialEventStageDescription specialEventStageDescription = new SpecialEventStageDescription();
		specialEventStageDescription.stagePosition = stages.Count;

		return stageId == 0 ? null : specialEventStageDescription;
	}

	public SpecialEventStageDescription GetStageByPosition(int position) {
		// Position is a zero-based list index, not a stage id; any index out of range gives null.
		if (position >= 0 && position < stages.Count) {
			return stages[position];
		}
		return null;
	}

	public int GetTicketCost() {

		CostData productCost = ConfigurationManager.Instance.GetProductCost(ticketProductId);
		// Without cost data for ticketProductId, the ticket counts as free and costs 0.
		if (productCost != null) {
			return productCost.cost;
		}

		return 0;
	}

	public bool HasStartingTimeDefined() {
		return startDate != null && startDate.HasValue;
	}

	public bool HasBeenVisibleForUsers() {
		// True only once server time is strictly later than startDate plus
		// hoursBeforeBotCanDisplayCup; for example, a 10:00 start with 2 hours gives true from
		// just after 12:00. With no start date, the result is false.
		return startDate != null
			&& startDate.HasValue
			&& (PlayerData.Instance.currentServerDateTime > startDate.Value.AddHours(hoursBeforeBotCanDisplayCup));
	}

	public override string ToString() {
		StringBuilder result = new StringBuilder();
		result.Append(id);
		result.Append(", ");
		result.Append(nameId);
		result.Append(", ");
		result.Append(assetBundlePackageName);
		result.Append(", ");
		result.Append(cupTypeName);
		result.Append(", ");
		result.Append(myCupItemId);
		result.Append(", ");
		result.Append(numberOfLifes);
		result.Append(", ");
		result.Append(ListExtensionsUnity.Log(stages, ", ", "[]"));
		result.Append(", ");
		result.Append(ticketProductId);
		result.Append(", ");
		result.Append(isEndless);
		result.Append(".");
		return result.ToString();
	}
}
