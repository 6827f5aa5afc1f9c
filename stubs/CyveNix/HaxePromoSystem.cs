// Stand-in for the CyveNix promo system: the promo engine that reads a promo configuration and runs its promos.
using System;
using System.Collections.Generic;
using System.Text.Json;
using static CyveNix.FoundationData.PromoDefinition;
using UnityEngine;

namespace CyveNix.Components.HaxeImplementation
{
	public class HaxePromoSystem : PromoSystem
	{
		class Definition
		{
			public string id;
			public string bundle = string.Empty;
			public string product = string.Empty;
			public string startEvent = string.Empty;
			public string endEvent = string.Empty;
			public int priority;
			public float cooldown;
			public double duration;
			public bool popup;
			public bool customGfx;
			public bool timer;
			public List<string[]> actions = new List<string[]>();
			public Dictionary<string, string> replacements = new Dictionary<string, string>();
		}

		class ActivePromo
		{
			public double endTime;
			public bool popupShown;
		}

		readonly string promoSystemId;
		readonly string userId;
		readonly string configurationString;
		readonly PromoActionDelegate actionDelegate;
		readonly PromoPersistenceDelegate persistenceDelegate;
		readonly PromoDataAccess dataAccess;
		readonly Dictionary<string, Definition> definitions = new Dictionary<string, Definition>();
		readonly Dictionary<string, ActivePromo> active = new Dictionary<string, ActivePromo>();

		public HaxePromoSystem(string promoSystemId, string userId, string configurationString,
			PromoActionDelegate actionDelegate, PromoPersistenceDelegate persistenceDelegate, PromoDataAccess dataAccess)
		{
			this.promoSystemId = promoSystemId;
			this.userId = userId;
			this.configurationString = configurationString;
			this.actionDelegate = actionDelegate;
			this.persistenceDelegate = persistenceDelegate;
			this.dataAccess = dataAccess;
		}

		static double Now()
		{
			return (DateTime.UtcNow - DateTime.UnixEpoch).TotalSeconds;
		}

		static string Str(JsonElement e, string name)
		{
			JsonElement v;
			return e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : string.Empty;
		}

		static double Num(JsonElement e, string name)
		{
			JsonElement v;
			return e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.Number ? v.GetDouble() : 0;
		}

		static bool Bool(JsonElement e, string name)
		{
			JsonElement v;
			return e.TryGetProperty(name, out v) && v.ValueKind == JsonValueKind.True;
		}

		void ParseConfiguration()
		{
			if (string.IsNullOrEmpty(configurationString))
			{
				return;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(configurationString))
				{
					JsonElement promos;
					if (!doc.RootElement.TryGetProperty("promos", out promos) || promos.ValueKind != JsonValueKind.Array)
					{
						return;
					}
					foreach (JsonElement p in promos.EnumerateArray())
					{
						Definition d = new Definition();
						d.id = Str(p, "id");
						d.bundle = Str(p, "bundle");
						d.product = Str(p, "product");
						d.startEvent = Str(p, "startEvent");
						d.endEvent = Str(p, "endEvent");
						d.priority = (int)Num(p, "priority");
						d.cooldown = (float)Num(p, "cooldown");
						d.duration = Num(p, "duration");
						d.popup = Bool(p, "popup");
						d.customGfx = Bool(p, "customGfx");
						d.timer = Bool(p, "timer");
						JsonElement list;
						if (p.TryGetProperty("actions", out list) && list.ValueKind == JsonValueKind.Array)
						{
							foreach (JsonElement a in list.EnumerateArray())
							{
								d.actions.Add(new string[] { Str(a, "type"), Str(a, "parameter"), Str(a, "successEvent"), Str(a, "failureEvent") });
							}
						}
						if (p.TryGetProperty("replacements", out list) && list.ValueKind == JsonValueKind.Object)
						{
							foreach (JsonProperty r in list.EnumerateObject())
							{
								d.replacements[r.Name] = r.Value.ToString();
							}
						}
						if (!string.IsNullOrEmpty(d.id))
						{
							definitions[d.id] = d;
						}
					}
				}
			}
			catch (JsonException e)
			{
				Debug.LogError("Promo system " + promoSystemId + ": bad configuration: " + e.Message);
			}
		}

		internal override void Start()
		{
			ParseConfiguration();
			string saved = persistenceDelegate.RetrieveSavedState();
			if (string.IsNullOrEmpty(saved))
			{
				return;
			}
			string[] parts = saved.Split(';');
			if (parts[0] != userId)
			{
				persistenceDelegate.Clear();
				return;
			}
			for (int i = 1; i < parts.Length; i++)
			{
				string[] fields = parts[i].Split(',');
				double endTime;
				if (fields.Length == 3 && definitions.ContainsKey(fields[0]) && double.TryParse(fields[1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out endTime) && endTime > Now())
				{
					active[fields[0]] = new ActivePromo { endTime = endTime, popupShown = fields[2] == "1" };
					NotifyActivated(fields[0]);
				}
			}
		}

		void SaveState()
		{
			string state = userId;
			foreach (KeyValuePair<string, ActivePromo> a in active)
			{
				state += ";" + a.Key + "," + a.Value.endTime.ToString(System.Globalization.CultureInfo.InvariantCulture) + "," + (a.Value.popupShown ? "1" : "0");
			}
			persistenceDelegate.PersistState(state);
		}

		bool ConditionsMet(Definition d)
		{
			return string.IsNullOrEmpty(d.product) || !dataAccess.PlayerOwnsProduct(d.product);
		}

		void Activate(Definition d)
		{
			active[d.id] = new ActivePromo { endTime = d.duration > 0 ? Now() + d.duration : double.MaxValue };
			SaveState();
			Debug.Log("Promo " + promoSystemId + "/" + d.id + " activated");
			NotifyActivated(d.id);
		}

		void Deactivate(string promoId)
		{
			if (!active.Remove(promoId))
			{
				return;
			}
			SaveState();
			Debug.Log("Promo " + promoSystemId + "/" + promoId + " deactivated");
			NotifyDeactivated(promoId);
		}

		internal override void Update(float deltaTime)
		{
			double now = Now();
			foreach (string promoId in new List<string>(active.Keys))
			{
				if (active[promoId].endTime <= now)
				{
					Deactivate(promoId);
				}
			}
		}

		internal override void TriggerEvent(string eventId)
		{
			foreach (Definition d in definitions.Values)
			{
				if (active.ContainsKey(d.id))
				{
					if (d.endEvent == eventId)
					{
						Deactivate(d.id);
					}
				}
				else if (d.startEvent == eventId && ConditionsMet(d))
				{
					Activate(d);
				}
			}
		}

		Definition Get(string promoId)
		{
			Definition d;
			return promoId != null && definitions.TryGetValue(promoId, out d) ? d : null;
		}

		internal override bool KnowsPromo(string promoId)
		{
			return Get(promoId) != null;
		}

		internal override bool CanStart(string promoId)
		{
			Definition d = Get(promoId);
			return d != null && !active.ContainsKey(promoId) && ConditionsMet(d);
		}

		internal override List<string> GetActivePromoIds()
		{
			return new List<string>(active.Keys);
		}

		internal override bool HasVisibleTimer(string promoId)
		{
			Definition d = Get(promoId);
			return d != null && d.timer && active.ContainsKey(promoId);
		}

		internal override float GetRemainingTime(string promoId)
		{
			ActivePromo a;
			if (promoId == null || !active.TryGetValue(promoId, out a) || a.endTime == double.MaxValue)
			{
				return 0.0f;
			}
			return (float)Math.Max(0, a.endTime - Now());
		}

		internal override string GetBundleId(string promoId)
		{
			Definition d = Get(promoId);
			return d != null ? d.bundle : string.Empty;
		}

		internal override string GetProductId(string promoId)
		{
			Definition d = Get(promoId);
			return d != null ? d.product : string.Empty;
		}

		internal override string GetButtonProductId(string promoId, int buttonIndex)
		{
			Definition d = Get(promoId);
			if (d == null || buttonIndex < 0 || buttonIndex >= d.actions.Count || d.actions[buttonIndex][0] != "in_app_purchase")
			{
				return string.Empty;
			}
			return d.actions[buttonIndex][1];
		}

		internal override bool HasPopup(string promoId)
		{
			Definition d = Get(promoId);
			return d != null && d.popup;
		}

		internal override bool HasCustomGfx(string promoId)
		{
			Definition d = Get(promoId);
			return d != null && d.customGfx;
		}

		internal override bool PopupPending(string promoId)
		{
			ActivePromo a;
			return active.TryGetValue(promoId, out a) && !a.popupShown;
		}

		internal override void OnPopupShown(string promoId)
		{
			ActivePromo a;
			if (active.TryGetValue(promoId, out a))
			{
				a.popupShown = true;
				SaveState();
			}
		}

		internal override Dictionary<string, string> GetStoreReplacements(string promoId)
		{
			Definition d = Get(promoId);
			return d != null ? new Dictionary<string, string>(d.replacements) : new Dictionary<string, string>();
		}

		internal override void GetBadgeInfo(string promoId, out int priority, out float cooldown)
		{
			Definition d = Get(promoId);
			priority = d != null ? d.priority : 0;
			cooldown = d != null ? d.cooldown : 0;
		}

		internal override void PerformPopupAction(string promoId, int buttonIndex)
		{
			Definition d = Get(promoId);
			if (d == null || !active.ContainsKey(promoId) || buttonIndex < 0 || buttonIndex >= d.actions.Count)
			{
				return;
			}
			string[] a = d.actions[buttonIndex];
			PopupAction action = new PopupAction(promoId, promoId + "_" + buttonIndex, () => a[0], () => a[1]);
			action.SetSuccessEventsGetter(() => string.IsNullOrEmpty(a[2]) ? new List<string>() : new List<string> { a[2] });
			action.SetFailureEventsGetter(() => string.IsNullOrEmpty(a[3]) ? new List<string>() : new List<string> { a[3] });
			if (action.Type == "in_app_purchase")
			{
				persistenceDelegate.PersistAction(action);
			}
			if (actionDelegate.Perform(action) == PromoActionDelegate.ActionResult.ACTION_CLOSE_ME)
			{
				DismissPopup(promoId);
			}
		}

		internal override void DismissPopup(string promoId)
		{
			OnPopupShown(promoId);
		}

		internal override void OnPurchaseFinished(string productId, bool success)
		{
			foreach (PopupAction action in persistenceDelegate.RetrieveActions())
			{
				if (action.Parameter != productId || Get(action.PromoId) == null)
				{
					continue;
				}
				persistenceDelegate.EraseAction(action);
				actionDelegate.PurchaseFinished(action.PromoId, productId, success);
				foreach (string eventId in success ? action.SuccessEvents : action.FailureEvents)
				{
					TriggerEvent(eventId);
				}
				if (success)
				{
					Deactivate(action.PromoId);
				}
			}
		}
	}
}
