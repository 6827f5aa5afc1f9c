using System;
using System.Collections.Generic;
using UnityEngine;
using soccer;

public class WclManager : Manager<WclManager>
{
    public static bool MainPageLoaded;

    private const float LeaderboardRefreshSecs = 60f;

    public string serverScoreboard;

    public leaderboard_country_entry userData = new leaderboard_country_entry();
    public leaderboard_country_entry userCountry = new leaderboard_country_entry();
    public seasonal_leaderboard_country_result topContributorsData;

    public bool leaderboardUpdateRequested;

    public event Action<int> OnUserScoredPoints;
    public event Action OnLeaderboardUpdate;
    public event Action OnTopContributorsUpdate;

    private List<leaderboard_country_entry> countries = new List<leaderboard_country_entry>();
    private seasonal_leaderboard_result lastResult;
    private bool updateGraphic;
    private float lastLeaderboardRequestTime = -1f;
    private bool countryRequested;
    private leaderboard_country_entry tappedCountry;

    void Update()
    {
        // the ranks once the main page is loaded, then each minute while a competition page shows them
        if (!leaderboardUpdateRequested && MainPageLoaded && (lastLeaderboardRequestTime < 0f
            || updateGraphic && TimeManager.time - lastLeaderboardRequestTime > LeaderboardRefreshSecs))
        {
            OnRequestLeaderboardUpdate();
        }
        if (countryRequested)
        {
            countryRequested = false;
            ServerConnection.Instance.SeasonalLeaderboardTopContributorsRequest((tappedCountry ?? userCountry).country_code);
        }
    }

    public void ToggleUpdateGraphic(bool enabled)
    {
        updateGraphic = enabled;
    }

    public void OnRequestLeaderboardUpdate()
    {
        leaderboardUpdateRequested = true;
        lastLeaderboardRequestTime = TimeManager.time;
        ServerConnection.Instance.SeasonalLeaderboardRequest();
    }

    public void OnDesireLeaderboardUpdate()
    {
        if (leaderboardUpdateRequested)
        {
            return;
        }
        OnRequestLeaderboardUpdate();
    }

    public void OnLeaderboardReceived(seasonal_leaderboard_response response)
    {
        leaderboardUpdateRequested = false;

        countries = response.country_leaderboard ?? new List<leaderboard_country_entry>();
        countries.Sort((a, b) => a.rank.CompareTo(b.rank));

        ulong previousWinnings = userData.winnings;
        if (response.user_leaderboard != null)
        {
            userData = response.user_leaderboard;
        }

        leaderboard_country_entry country = countries.Find(c => c.country_code == userData.country_code);
        userCountry = country ?? new leaderboard_country_entry() { country_code = userData.country_code };

        if (userData.winnings > previousWinnings && OnUserScoredPoints != null)
        {
            OnUserScoredPoints(0);
        }

        if (OnLeaderboardUpdate != null)
        {
            OnLeaderboardUpdate();
        }
    }

    // Sent at the next frame: the country row tapped tells its country after it opens the popup that asks.
    public void OnCountryLeaderboardRequest()
    {
        countryRequested = true;
    }

    public void OnCountryTapped(int index)
    {
        tappedCountry = GetLeadearboardCountryAt(index);
    }

    public void OnCountryLeaderboardReceived(seasonal_leaderboard_country_result response)
    {
        topContributorsData = response;
        topContributorsData.top_contributors.Sort((a, b) => a.rank.CompareTo(b.rank));

        if (OnTopContributorsUpdate != null)
        {
            OnTopContributorsUpdate();
        }
    }

    public List<leaderboard_country_entry> GetLeaderboardCountries()
    {
        return countries;
    }

    public leaderboard_country_entry GetLeadearboardCountryAt(int index)
    {
        if (index < 0 || index >= countries.Count)
        {
            return null;
        }
        return countries[index];
    }

    public leaderboard_entry GetTopContributorAt(int index)
    {
        if (topContributorsData == null || index < 0 || index >= topContributorsData.top_contributors.Count)
        {
            return null;
        }
        return topContributorsData.top_contributors[index];
    }

    public void RemoveUserCountryScore()
    {
        userData.winnings = 0;
    }

    public int GetTicketsQuantity()
    {
        SpecialEventsManager events = Manager<SpecialEventsManager>.Get();
        if (events == null || !events.HasActiveEvent())
        {
            return -1;
        }

        string ticketProductId = events.GetActiveEvent(false).thisEvent.ticketProductId;
        if (string.IsNullOrEmpty(ticketProductId))
        {
            return -1;
        }

        ProductData ticket = ConfigurationManager.Instance.GetProductInfo(ticketProductId);
        if (ticket == null)
        {
            return -1;
        }

        PlayerData.ProductInfo info = PlayerData.Instance.GetProductInfo(ticket.productId);
        return info != null ? info.quantity : 0;
    }

    public void OnLeaderboardsEnded(seasonal_leaderboard_result result)
    {
        lastResult = result;
    }

    public void OnRewardReceived(seasonal_leaderboard_result result)
    {
        lastResult = result;
    }

    public int GetRewardPrize()
    {
        if (lastResult == null || lastResult.award == null)
        {
            return 0;
        }
        return lastResult.award.amount;
    }

    public bool GetRewardIsCash()
    {
        if (lastResult == null || lastResult.award == null)
        {
            return false;
        }
        return lastResult.award.type == leaderboard_award.result_type.CASH;
    }
}
