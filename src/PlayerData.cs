using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using soccer;

public class PlayerData
{
	public class UserData
	{
		public string id = string.Empty;
		public string session_id = string.Empty;
		public string user_name = string.Empty;
		public string diplay_name = string.Empty;
		public string country_code = string.Empty;
		public int level;
		public int xp;
		public Sprite avatar;
		public ulong softCurrency;
		public ulong hardCurrency;
		public ulong prevSoftCurrency;
		public ulong prevHardCurrency;
		public ulong total_winnings;
		public int gamesPlayed;
		public int goals_scored;
		public int best_win_streak;
		public string best_result_shooting = string.Empty;
		public int best_rank_global;
		public int best_rank_country;
	}

	public class LoginData
	{
		public create_session.realm_enum realm;
		public string push_notification_token = string.Empty;
		public string authentication_token = string.Empty;
		public string username = string.Empty;
		public string password = string.Empty;
		public bool offlineMode;
	}

	public class ProductInfo
	{
		public int quantity;
		public bool isNew;
	}

	public class CurrencyPrize
	{
		public bool isHardCurrency;
		public int quantity;
	}

	public class TierInfo
	{
		public int population;
	}

	private static PlayerData instance;

	public static PlayerData Instance
	{
		get
		{
			if (instance == null)
				instance = new PlayerData();
			return instance;
		}
	}

	public UserData userData = new UserData();
	public LoginData loginData = new LoginData();

	public bool dataPlayerReady;
	public bool avatarReceived;

	private Dictionary<string, ProductInfo> products = new Dictionary<string, ProductInfo>();
	private Dictionary<int, TierInfo> tiersInfo = new Dictionary<int, TierInfo>();
	private int dailySpinOwned;
	private int careerSoftRewardPending;
	private int careerHardRewardPending;

	private double serverTimeOffsetMs;

	private const string COMPETITION_RESULT_KEY = "_competition_result_";

	public double currentServerUnixTimestamp
	{
		get { return (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds + serverTimeOffsetMs; }
	}

	public DateTime currentServerDateTime
	{
		get { return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds(currentServerUnixTimestamp); }
	}

	public void SyncClientAndServerTime(ulong serverTimestamp)
	{
		double localNow = (DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
		serverTimeOffsetMs = serverTimestamp - localNow;
	}

	public void Initialize(session_state data)
	{
		if (userData.id != data.user_id)
		{
			products.Clear();
			avatarReceived = false;
		}

		userData.id = data.user_id;

		if (data.server_timestamp > 0)
			SyncClientAndServerTime(data.server_timestamp);

		dataPlayerReady = true;

		if (LoginManager.Instance != null)
			LoginManager.Instance.OnLogin();

		ServerConnection.Instance.GetUserInfo();
		RequestAvatar();
	}

	public void initializeForOffline()
	{
		if (string.IsNullOrEmpty(userData.id))
		{
			userData.id = loginData.authentication_token;
			userData.user_name = ServerConnection.Instance.guestPrefix + loginData.authentication_token;
			userData.diplay_name = userData.user_name;
		}

		dataPlayerReady = true;
	}

	public void OnClientDisconnectReceived(disconnect disconnectData)
	{
		dataPlayerReady = false;
		Debug.Log("Session closed by the server: " + disconnectData.reason);
	}

	private void RequestAvatar()
	{
		if (SpriteCacheManager.Instance == null)
			return;

		string avatarUrl = ServerConnection.Instance.GetAvatarUrl(userData.id);
		if (string.IsNullOrEmpty(userData.user_name) || userData.user_name.StartsWith(ServerConnection.Instance.guestPrefix))
			avatarUrl = ServerConnection.Instance.GetDefaultAvatarUrl();

		Sprite cached = SpriteCacheManager.Instance.GetSpriteFromCache(avatarUrl, SpriteCacheManager.PERMANENT_CATEGORY, OnAvatarReceived, OnAvatarFailedReceived);
		if (cached != null)
			OnAvatarReceived(cached, avatarUrl);
	}

	private void OnAvatarReceived(Sprite sprite, string url)
	{
		userData.avatar = sprite;
		avatarReceived = true;
	}

	private void OnAvatarFailedReceived(string url)
	{
		avatarReceived = false;
	}

	public user_data GetAsUser_data()
	{
		user_data data = new user_data();
		data.user_id = userData.id;
		data.display_name = userData.diplay_name;
		data.country_code = userData.country_code;
		data.level = userData.level;
		data.total_winnings = userData.total_winnings;
		data.games_played = userData.gamesPlayed;
		data.goals_scored = userData.goals_scored;
		data.best_win_streak = userData.best_win_streak;
		data.best_shots = userData.best_result_shooting;
		data.best_rank_global = userData.best_rank_global;
		data.best_rank_country = userData.best_rank_country;
		return data;
	}

	#region Currencies

	public bool CanAfford(CostData.CurrencyType currencyType, int amount)
	{
		switch (currencyType)
		{
			case CostData.CurrencyType.SoftCurrency:
				return userData.softCurrency >= (ulong)Math.Max(amount, 0);
			case CostData.CurrencyType.HardCurrency:
				return userData.hardCurrency >= (ulong)Math.Max(amount, 0);
			default:
				return false;
		}
	}

	public void AddSoftCurrency(int amount)
	{
		userData.prevSoftCurrency = userData.softCurrency;
		userData.softCurrency = ApplyDelta(userData.softCurrency, amount);
	}

	public void AddHardCurrency(int amount)
	{
		userData.prevHardCurrency = userData.hardCurrency;
		userData.hardCurrency = ApplyDelta(userData.hardCurrency, amount);
	}

	public void SpendSoftCurrency(int amount)
	{
		userData.prevSoftCurrency = userData.softCurrency;
		userData.softCurrency = ApplyDelta(userData.softCurrency, -amount);
	}

	public void SpendHardCurrency(int amount)
	{
		userData.prevHardCurrency = userData.hardCurrency;
		userData.hardCurrency = ApplyDelta(userData.hardCurrency, -amount);
	}

	private static ulong ApplyDelta(ulong value, long delta)
	{
		long result = (long)value + delta;
		return result < 0 ? 0 : (ulong)result;
	}

	public void OnCareerServerRewardReceived(bool isHardCurrency, int amount)
	{
		if (isHardCurrency)
			careerHardRewardPending += amount;
		else
			careerSoftRewardPending += amount;
	}

	public void OnCareerClientRewardCollected(bool isHardCurrency, int amount)
	{
		if (isHardCurrency)
		{
			int pending = Math.Min(careerHardRewardPending, amount);
			careerHardRewardPending -= pending;
			SpendHardCurrency(pending);
		}
		else
		{
			int pending = Math.Min(careerSoftRewardPending, amount);
			careerSoftRewardPending -= pending;
			SpendSoftCurrency(pending);
		}
	}

	#endregion

	#region Products

	public void UpdateProduct(string id, user_info_update.type_enum type, int amount)
	{
		switch (type)
		{
			case user_info_update.type_enum.hard_currency:
			case user_info_update.type_enum.HardCurrencyName:
			case user_info_update.type_enum.ws:
				userData.hardCurrency = userData.prevHardCurrency = (ulong)Math.Max(amount, 0);
				return;
			case user_info_update.type_enum.soft_currency:
			case user_info_update.type_enum.SoftCurrencyName:
			case user_info_update.type_enum.cs:
				userData.softCurrency = userData.prevSoftCurrency = (ulong)Math.Max(amount, 0);
				return;
		}

		int productId = ResolveProductId(id);
		if (productId <= 0)
			return;

		bool isDelta = type == user_info_update.type_enum.BAG || type == user_info_update.type_enum.TIMED_BAG
			|| type == user_info_update.type_enum.InventoryName || type == user_info_update.type_enum.BALL || ProductIsBallQuantity(productId);

		if (isDelta)
			AddProductQuantity(productId, amount);
		else
			SetProductQuantity(productId, amount);

		int quantity = GetProductInfo(productId).quantity;

		if (ProductIsBallQuantity(productId))
			Manager<BallsManager>.Get().UpdateBallQuantityByQuantityId(productId, quantity);

		if (ProductIsSkillQuantity(productId))
			Soccer.SkillsManager.Instance.UpdateSkillQuantityByQuantityId(productId, quantity);
		else if (ProductIsSkill(productId))
			Soccer.SkillsManager.Instance.UpdateSkillQuantity(productId, quantity);
	}

	private int ResolveProductId(string id)
	{
		if (string.IsNullOrEmpty(id))
			return 0;

		int productId;
		if (int.TryParse(id, out productId))
			return productId;

		ProductData data = ConfigurationManager.Instance.GetProductInfo(id);
		return data != null ? data.productId : 0;
	}

	private void AddProductQuantity(int productId, int delta)
	{
		ProductInfo info = GetProductInfo(productId);
		SetProductQuantity(productId, (info != null ? info.quantity : 0) + delta);
	}

	private void SetProductQuantity(int productId, int quantity)
	{
		ProductInfo info;
		if (!products.TryGetValue(productId.ToString(), out info))
		{
			info = new ProductInfo();
			products.Add(productId.ToString(), info);
		}

		info.isNew = info.quantity <= 0 && quantity > 0;
		info.quantity = Math.Max(quantity, 0);
	}

	public ProductInfo GetProductInfo(int productId)
	{
		ProductInfo info;
		products.TryGetValue(productId.ToString(), out info);
		return info;
	}

	public bool OwnProduct(int productId)
	{
		ProductInfo info = GetProductInfo(productId);
		return info != null && info.quantity > 0;
	}

	public ProductInfo GetBagsInfo(int bagId)
	{
		return GetProductInfo(bagId);
	}

	public void UpdateBagsOwned(int bagId, int delta)
	{
		AddProductQuantity(bagId, delta);
	}

	public void UpdateBags(List<user_info_update> bagUpdates)
	{
		if (bagUpdates == null)
			return;

		for (int i = 0; i < bagUpdates.Count; i++)
		{
			SetProductQuantity(bagUpdates[i].product_id, bagUpdates[i].final_amount);
		}
	}

	public int GetDailySpinLeft()
	{
		return dailySpinOwned;
	}

	public void SetDailySpinOwned(int spins)
	{
		dailySpinOwned = Math.Max(spins, 0);
	}

	public void UpdateDailySpinOwned(int delta)
	{
		SetDailySpinOwned(dailySpinOwned + delta);
	}

	public TierInfo GetTierInfo(int tierId)
	{
		TierInfo info;
		if (!tiersInfo.TryGetValue(tierId, out info))
		{
			info = new TierInfo();
			tiersInfo.Add(tierId, info);
		}
		return info;
	}

	public static bool ProductIsSoftCurrency(int productId)
	{
		ProductData data = ConfigurationManager.Instance.GetProductInfo(productId);
		return data != null && data.productType != null && data.productType.StartsWith("type_coins");
	}

	public static bool ProductIsHardCurrency(int productId)
	{
		ProductData data = ConfigurationManager.Instance.GetProductInfo(productId);
		return data != null && data.productType != null && data.productType.StartsWith("type_cash");
	}

	public static bool ProductIsBall(int productId)
	{
		return Manager<BallsManager>.Get() != null && Manager<BallsManager>.Get().IsInitialized() && Manager<BallsManager>.Get().GetBallIds().Contains(productId);
	}

	public static bool ProductIsBallQuantity(int productId)
	{
		return Manager<BallsManager>.Get() != null && Manager<BallsManager>.Get().IsInitialized() && Manager<BallsManager>.Get().IsBallQuantityId(productId);
	}

	public static bool ProductIsSkill(int productId)
	{
		return Soccer.SkillsManager.Instance != null && Soccer.SkillsManager.Instance.GetSkill(productId) != null;
	}

	public static bool ProductIsSkillQuantity(int productId)
	{
		return Soccer.SkillsManager.Instance != null && Soccer.SkillsManager.Instance.GetSkillByQuantityId(productId) != null;
	}

	public static bool ProductIsCustomizationItem(int productId)
	{
		return Manager<CharacterCustomizationManager>.Get() != null && Manager<CharacterCustomizationManager>.Get().GetCustomizationItem(productId) != null;
	}

	public static bool ProductIsPomItem(int productId)
	{
		ProductData data = ConfigurationManager.Instance.GetProductInfo(productId);
		return data != null && !string.IsNullOrEmpty(data.promotionType) && SoccerPom.IsPomPromo(data.promotionType);
	}

	public static bool ProductIsPromotion(int productId)
	{
		ProductData data = ConfigurationManager.Instance.GetProductInfo(productId);
		return data != null && !string.IsNullOrEmpty(data.promotionType) && data.promotionType != "none" && !SoccerPom.IsPomPromo(data.promotionType);
	}

	public static bool ProductIsSpecialEventItem(int productId)
	{
		return Manager<SpecialEventsManager>.Get() != null && Manager<SpecialEventsManager>.Get().GetEventFromCupItemId(productId) != null;
	}

	public static bool ProductIsSpecialEventTicket(int productId)
	{
		if (Manager<SpecialEventsManager>.Get() == null || Manager<SpecialEventsManager>.Get().GetAllEvents() == null)
			return false;

		foreach (SpecialEventDescription specialEvent in Manager<SpecialEventsManager>.Get().GetAllEvents().Values)
		{
			if (string.IsNullOrEmpty(specialEvent.ticketProductId))
				continue;

			ProductData data = ConfigurationManager.Instance.GetProductInfo(specialEvent.ticketProductId);
			if (data != null && data.productId == productId)
				return true;
		}
		return false;
	}

	#endregion

	#region Competition results

	public void SaveCompetitionResult(long competitionId, leaderboard_results results)
	{
		if (results == null)
			return;

		using (MemoryStream stream = new MemoryStream())
		{
			ProtoBuf.Serializer.Serialize(stream, results);
			// the session state brings the last competition's results with the new competition's id: kept as the last one's
			PlayerPrefs.SetString(userData.id + COMPETITION_RESULT_KEY + (competitionId - 1), Convert.ToBase64String(stream.ToArray()));
			PlayerPrefs.Save();
		}
	}

	public bool GetCompetitionResult(long competitionId, leaderboard_result.result_type type, ref List<leaderboard_entry> entries, ref string localizationKey)
	{
		string saved = PlayerPrefs.GetString(userData.id + COMPETITION_RESULT_KEY + competitionId, string.Empty);
		if (string.IsNullOrEmpty(saved))
			return false;

		leaderboard_results results;
		using (MemoryStream stream = new MemoryStream(Convert.FromBase64String(saved)))
		{
			results = ProtoBuf.Serializer.Deserialize<leaderboard_results>(stream);
		}

		for (int i = 0; i < results.leaderboards.Count; i++)
		{
			leaderboard_result result = results.leaderboards[i];
			if (result.type != type)
				continue;

			entries.AddRange(result.entries);
			localizationKey = type == leaderboard_result.result_type.result_type_league ? result.league.ToString() : result.country;
			return true;
		}
		return false;
	}

	#endregion
}
