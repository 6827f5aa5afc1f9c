using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace GameServer
{
    public class Product
    {
        public string Id;
        public int ProductId;
        public string Type;
        public string Currency;
        public int Price;
        public int Amount;
    }

    public class OtherProduct
    {
        public int ProductId;
        public string Type;
        public int[] Prices;
        public string[] Currencies;
    }

    public class TimedBagKind
    {
        public int Id;
        public int TierId;
        public int Time;
        public string PriceType;
        public int PricePerTime;
        public int TimePerPrice;
        public int Coins;
        public int Cards;
        public int Cash;
    }

    public class SpinPrize
    {
        public string Type;
        public int Amount;
        public bool Gold;
    }

    // A prize for a rank: a competition's (its event, the country's rank, the player's rank in the country up to Rank) or a leaderboard's (ranks up to Rank).
    public class RankPrize
    {
        public int EventId;
        public int CountryRank;
        public int Rank;
        public string Currency; // "cash" or "coins"
        public int Amount;
    }

    // The prices and prizes the server charges and gives: read from the configuration file it serves (latest.txt names it).
    public class Catalog
    {
        public readonly Dictionary<string, Product> Products = new Dictionary<string, Product>();
        public readonly Dictionary<int, OtherProduct> OtherProducts = new Dictionary<int, OtherProduct>();
        public readonly List<TimedBagKind> TimedBags = new List<TimedBagKind>();
        public readonly List<SpinPrize> SpinPrizes = new List<SpinPrize>();
        public readonly Dictionary<int, int> TierFees = new Dictionary<int, int>();
        public readonly Dictionary<int, int> TierPrizes = new Dictionary<int, int>(); // a tier's prize less its taxes, as the client counts it (TierData.GetTierPrizeWithTaxes)
        public readonly Dictionary<int, int> RaceDurations = new Dictionary<int, int>(); // a shooting race tier's clock (ms): its matchDuration
        public readonly Dictionary<int, int> SkillsByQuantityId = new Dictionary<int, int>(); // a skill's cards product: the skill
        public readonly List<(int Id, int QuantityId)> Balls = new List<(int, int)>(); // the served balls, whose cards the shop's deals sell
        public readonly List<int> StarterBalls = new List<int>(); // the quantity ids of the balls a new player owns: those open from level 0
        public int GiftAmount; // the coins of a friend's gift (general: giftAmount)
        public readonly Dictionary<int, (string Id, int Amount)> StagePrizes = new Dictionary<int, (string, int)>(); // a career stage's prize at its first win
        public readonly List<(int Id, int[] Stars)> CareerStages = new List<(int, int[])>(); // the career stages in their served order, with their starsValues
        public readonly Dictionary<int, (int Fee, int Prize)> StageStakes = new Dictionary<int, (int, int)>(); // a career stage's match: its entryFee and winPrize
        public readonly Dictionary<int, (bool Cash, int Amount)> AchievementPrizes = new Dictionary<int, (bool, int)>(); // an achievement level's reward, by its level id
        public readonly List<RankPrize> CompetitionPrizes = new List<RankPrize>(); // seasonalLeaderboardsPrizes
        public readonly List<RankPrize> LeaderboardPrizes = new List<RankPrize>(); // leaderboardsPrizesBonus: the world leaderboard's season
        public readonly List<(int FromLevel, int Id)> Leagues = new List<(int, int)>(); // leagues: a league from its first level on
        public readonly Dictionary<int, List<(int Id, string RewardId)>> EventStages = new Dictionary<int, List<(int, string)>>(); // a special event's stages in their order (cupEventsStagesList)
        public readonly Dictionary<int, int> EventLives = new Dictionary<int, int>(); // a special event's lives (cupEventsList: numberOfLifes)
        public readonly Dictionary<string, int> EventPrizes = new Dictionary<string, int>(); // a stage's reward, its coins (cupEventsLoopPrizes)

        private Dictionary<string, JsonElement> valueMap = new Dictionary<string, JsonElement>();

        public static Catalog Load(string contentDir)
        {
            Catalog catalog = new Catalog();
            string latest = Path.Combine(contentDir, "latest.txt");
            string file = File.Exists(latest) ? Path.Combine(contentDir, File.ReadAllText(latest).Trim()) : null;
            if (file == null || !File.Exists(file))
            {
                Console.WriteLine("no configuration in " + contentDir + ": nothing to sell or give");
                return catalog;
            }
            using (JsonDocument document = JsonDocument.Parse(File.ReadAllText(file)))
                catalog.Read(document.RootElement);
            return catalog;
        }

        private void Read(JsonElement root)
        {
            if (root.TryGetProperty("valueMap", out JsonElement map) && map.ValueKind == JsonValueKind.Object)
                valueMap = map.EnumerateObject().ToDictionary(p => p.Name, p => p.Value.Clone());
            JsonElement configuration = root.GetProperty("configuration");
            foreach (JsonElement row in Sheet(configuration, "purchasesList"))
            {
                Product product = new Product { Id = Text(row, "id"), ProductId = Number(row, "productId"), Type = Text(row, "productType"), Currency = Text(row, "currency"), Price = Number(row, "price"), Amount = Number(row, "amount") };
                Products[product.Id] = product;
            }
            foreach (JsonElement row in Sheet(configuration, "purchasesOtherList"))
                OtherProducts[Number(row, "id")] = new OtherProduct
                {
                    ProductId = Number(row, "productId"),
                    Type = Text(row, "type"),
                    Prices = Text(row, "priceList").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(p => int.Parse(p.Trim())).ToArray(),
                    Currencies = Text(row, "currencyList").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(c => c.Trim()).ToArray()
                };
            foreach (JsonElement row in Sheet(configuration, "skillsList"))
                SkillsByQuantityId[Number(row, "quantityId")] = Number(row, "id");
            foreach (JsonElement row in Sheet(configuration, "timedBagsList"))
                TimedBags.Add(new TimedBagKind
                {
                    Id = Number(row, "id"), TierId = Number(row, "tierId"), Time = Number(row, "time"), PriceType = Text(row, "priceType"),
                    PricePerTime = Number(row, "pricePerTime"), TimePerPrice = Number(row, "timePerPrice"), Coins = Number(row, "coinsPrizeDesc"), Cash = Number(row, "cashPrizeDesc"), Cards = Number(row, "cardsPrizeDesc")
                });
            foreach (JsonElement row in Sheet(configuration, "playerMatchesList"))
            {
                TierFees[Number(row, "id")] = Number(row, "price");
                TierPrizes[Number(row, "id")] = Number(row, "prize") - (int)(Number(row, "prize") / 100.0f * Number(row, "taxes"));
            }
            foreach (JsonElement row in Sheet(configuration, "playerMatchesList").Where(r => Text(r, "tierGameplay") == "TargetRace"))
                RaceDurations[Number(row, "id")] = Number(row, "matchDuration");
            foreach (JsonElement row in Sheet(configuration, "ballsList"))
            {
                if (Number(row, "quantityId") > 0 && Number(row, "level") == 0)
                    StarterBalls.Add(Number(row, "quantityId"));
                Balls.Add((Number(row, "id"), Number(row, "quantityId")));
            }
            CareerStages.AddRange(Sheet(configuration, "careerStages").Select(row => (Number(row, "ID"), Text(row, "starsValues").Split(',', StringSplitOptions.RemoveEmptyEntries).Select(v => int.Parse(v.Trim())).ToArray())));
            foreach (JsonElement row in Sheet(configuration, "careerStages"))
                StageStakes[Number(row, "ID")] = (Number(row, "entryFee"), Number(row, "winPrize"));
            foreach (JsonElement row in Sheet(configuration, "careerStages"))
                if (Text(row, "specialPrizeID") != string.Empty)
                    StagePrizes[Number(row, "ID")] = (Text(row, "specialPrizeID"), Number(row, "specialPrizeAmount"));
            foreach (JsonElement row in Sheet(configuration, "achievementsList"))
            {
                string[] levels = Text(row, "levelIds").Split(','), prizes = Text(row, "prizes").Split(','), types = Text(row, "prizeTypes").Split(',');
                for (int i = 0; i < levels.Length && i < prizes.Length; i++) // a level's prize type, or the last given (as the client parses them)
                    AchievementPrizes[int.Parse(levels[i])] = (types[Math.Min(i, types.Length - 1)].Trim().ToLowerInvariant() == "cash", int.Parse(prizes[i]));
            }
            foreach (JsonElement row in Sheet(configuration, "general"))
                GiftAmount = Number(row, "giftAmount");
            foreach (JsonElement row in Sheet(configuration, "seasonalLeaderboardsPrizes"))
                CompetitionPrizes.Add(new RankPrize { EventId = Number(row, "specialEventId"), CountryRank = Number(row, "countryRank"), Rank = Number(row, "playerRank"), Currency = Text(row, "productId"), Amount = Number(row, "productAmount") });
            foreach (JsonElement row in Sheet(configuration, "leaderboardsPrizesBonus"))
                LeaderboardPrizes.Add(new RankPrize { Rank = Number(row, "rank"), Currency = Text(row, "productId"), Amount = Number(row, "productAmount") });
            foreach (JsonElement row in Sheet(configuration, "leagues"))
                Leagues.Add((Number(row, "fromLevel"), Number(row, "id")));
            foreach (JsonElement row in Sheet(configuration, "dailySpin"))
                SpinPrizes.Add(new SpinPrize { Type = Text(row, "type"), Amount = Number(row, "amount"), Gold = Text(row, "isGoldSpinPrize").ToLowerInvariant() == "yes" });
            foreach (JsonElement row in Sheet(configuration, "cupEventsList"))
                EventLives[Number(row, "id")] = Number(row, "numberOfLifes");
            foreach (JsonElement row in Sheet(configuration, "cupEventsStagesList").OrderBy(r => Number(r, "position")))
            {
                if (!EventStages.ContainsKey(Number(row, "chapterId")))
                    EventStages[Number(row, "chapterId")] = new List<(int, string)>();
                EventStages[Number(row, "chapterId")].Add((Number(row, "id"), Text(row, "rewardId")));
            }
            foreach (JsonElement row in Sheet(configuration, "cupEventsLoopPrizes"))
                if (Text(row, "prizeId") != string.Empty && !EventPrizes.ContainsKey(Text(row, "rewardId")))
                    EventPrizes[Text(row, "rewardId")] = Number(row, "coins");
        }

        // A level's league: the one of the highest first level up to it (0 below all), as the client reads it.
        public int LeagueOf(int level)
        {
            return Leagues.Where(l => l.FromLevel <= level).OrderByDescending(l => l.FromLevel).Select(l => l.Id).FirstOrDefault();
        }

        // The product of the given kind (type_coins, type_cash...) that a prize of coins or cash is counted in.
        public Product OfType(string type)
        {
            return Products.Values.FirstOrDefault(p => p.Type != null && p.Type.StartsWith(type));
        }

        private static IEnumerable<JsonElement> Sheet(JsonElement configuration, string name)
        {
            return configuration.TryGetProperty(name, out JsonElement rows) && rows.ValueKind == JsonValueKind.Array ? rows.EnumerateArray() : Enumerable.Empty<JsonElement>();
        }

        private string Text(JsonElement row, string name)
        {
            if (!row.TryGetProperty(name, out JsonElement cell) || cell.ValueKind != JsonValueKind.Object)
                return string.Empty;
            JsonElement value;
            if (!cell.TryGetProperty("_value", out value) && !(cell.TryGetProperty("_key", out JsonElement key) && valueMap.TryGetValue(key.GetString(), out value)))
                return string.Empty;
            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.GetRawText();
        }

        private int Number(JsonElement row, string name)
        {
            string text = Text(row, name);
            int end = 0;
            while (end < text.Length && (char.IsDigit(text[end]) || (end == 0 && text[end] == '-')))
                end++;
            return int.TryParse(text.Substring(0, end), out int number) ? number : 0;
        }
    }
}
