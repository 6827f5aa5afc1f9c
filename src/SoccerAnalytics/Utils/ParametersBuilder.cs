/*
 * Builds the key/value parameter dictionaries that analytics events carry. Each public static
 * builder returns a new Dictionary<string, object> filled from its event-data argument and from
 * global game state read through singletons such as PlayerData, GameManager, SoccerPromotions and
 * SkillsManager. Match, cup event and gifting builders start a dictionary and pass it to private
 * helpers that append shared keys. Because Dictionary.Add throws on a repeated key, the keys a
 * builder adds and the keys its helpers add must never overlap. Float durations and remaining
 * times are rounded to ints, and many booleans are turned into fixed text labels; the class keeps
 * no state between calls.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using JalneLio.Utils;
using Soccer;
using SoccerAnalytics;
using SoccerAnalytics.EventsData;

namespace SoccerAnalytics.Utils
{
	/// <summary>
	/// Every member other than the empty constructor is static, so callers use the builders without
	/// making an instance.
	/// </summary>
	public class ParametersBuilder
	{
		#region Constructors
		public ParametersBuilder()
		{
		}
		#endregion

		public static Dictionary<string, object> InAppPurchase(InAppPurchase purchase, bool isFirstPurchase)
		{
			// A null purchase yields an empty dictionary instead of throwing; most other builders
			// read their argument without such a check.
			if (purchase == null)
			{
				return new Dictionary<string, object>();
			}
			
			// The product header is stripped first, so the price and currency lookups below use
			// the same shortened id that is reported as product_id.
			string productId = JalneLio.InAppManager.RemoveProductIdHeader(purchase.fullProductId);
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			paramsDict.Add( "product_id", productId );
			// Price and currency come from the store catalogue at build time rather than from the
			// purchase object.
			paramsDict.Add( "total", SoccerInApps.Instance.GetLocalizedNumericPrice(productId) );
			paramsDict.Add( "currency_code", SoccerInApps.Instance.GetCurrencyCode(productId) );
			paramsDict.Add( "client_version", PluginsUtils.GetVersionString() );
			paramsDict.Add( "player_level", PlayerData.Instance.userData.level );
			paramsDict.Add( "is_fist_purchase", isFirstPurchase );
			
			return paramsDict;
		}
		
		public static Dictionary<string, object> FreeCoins(string step, string origin, int rewardAmount)
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			// A null step or origin is stored as an empty string, so both keys are always present
			// with a string value.
			paramsDict.Add( "free_coins_step", step == null ? string.Empty : step );
			paramsDict.Add( "placement", origin == null ? string.Empty : origin );
			paramsDict.Add( "coins_amount", rewardAmount );
			return paramsDict;
		}
		
		public static Dictionary<string, object> SpinWin(SpinWinData spinwin)
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			// A skipped spin reports a prize of 0 and the id "none" whatever prizeAmount and
			// prizeType hold; for example, spinSkipped true with prizeAmount 50 still gives
			// prize_amount 0.
			paramsDict.Add( "prize_amount", spinwin.spinSkipped ? 0 : spinwin.prizeAmount );
			paramsDict.Add( "prize_id", spinwin.spinSkipped ? "none" : spinwin.prizeType );
			paramsDict.Add( "type", spinwin.isGoldSpin ? "Gold" : "Free" );
			paramsDict.Add( "skipped", spinwin.spinSkipped );
			paramsDict.Add( "placement", spinwin.placement );
			paramsDict.Add( "counter_previous_free_spin", spinwin.previousFreeSpin );
			paramsDict.Add( "counter_previous_gold_spin", spinwin.previousGoldSpin );
			return paramsDict;
		}
		
		public static Dictionary<string, object> SportBags(SportBagData sportbag)
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			paramsDict.Add( "bag_items", sportbag.GetItemIds() );
			// The category "common" is reported as "standard" and any other category passes
			// through unchanged; Equals is called on category, so a null category throws
			// NullReferenceException.
			paramsDict.Add( "bag_type", sportbag.category.Equals("common") ? "standard" : sportbag.category );
			paramsDict.Add( "placement", sportbag.placement );
			return paramsDict;
		}
		
		public static Dictionary<string, object> MatchMaking(MatchMakingData matchmaking)
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			paramsDict.Add( "match_type", matchmaking.isFreeKicks ? "free_kicks" : "shooting_race" );
			// Mathf.RoundToInt rounds halves to the even integer, so a duration of 47.6 gives 48
			// and 12.5 gives 12.
			paramsDict.Add( "duration", Mathf.RoundToInt(matchmaking.duration) );
			// The tier id is sent as a string, not as a number.
			paramsDict.Add( "tier_id", matchmaking.tierId.ToString() );
			paramsDict.Add( "is_rematch", matchmaking.isRematch );
			// Career mode is read from GameManager's static flag when the event is built, not from
			// the matchmaking data.
			paramsDict.Add( "is_career_match", GameManager.isInCareerMode );
			paramsDict.Add( "match_id", matchmaking.matchId );
			paramsDict.Add( "result", matchmaking.result );
			paramsDict.Add( "placement", matchmaking.placement );
			return paramsDict;
		}
		
		public static Dictionary<string, object> Upgrade(UpgradeData upgrade)
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			paramsDict.Add( "upgrade_id", upgrade.id.ToString() );
			paramsDict.Add( "upgrade_type", upgrade.type );
			paramsDict.Add( "currency_name", upgrade.isHardCurrency ? "cash" : "coins" );
			paramsDict.Add( "currency_amount", upgrade.amount );
			return paramsDict;
		}
		
		public static Dictionary<string, object> Customization(CustomizationData customization)
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			paramsDict.Add( "duration", Mathf.RoundToInt(customization.duration) );
			paramsDict.Add( "category", customization.category );
			paramsDict.Add( "placement", customization.placement );
			return paramsDict;
		}
		
		public static Dictionary<string, object> FacebookLogin(string placement)
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			paramsDict.Add( "placement", placement );
			return paramsDict;
		}
		
		public static Dictionary<string, object> FacebookDetails(FacebookDetailsData fbFriends)
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			paramsDict.Add( "friends_count", fbFriends.friendsCount );
			paramsDict.Add( "invitable_friends_count", fbFriends.invitableCount );
			return paramsDict;
		}
		
		public static Dictionary<string, object> FacebookChallenge(FacebookChallengeData fbChallenge)
		{
			// The four shared keys are set first; the branch below then adds keys that depend on
			// whether the local player sent or received the invite.
			Dictionary<string,object> paramsDict = new Dictionary<string, object>() {
				{ "action",  fbChallenge.action },
				{ "game_mode",  fbChallenge.isFreeKicks ? "FreeKicks" : "ShootingRace" },
				{ "tier_id",  fbChallenge.tier_id.ToString() },
				{ "type",  fbChallenge.isSender ? "invite_sender" : "invite_receiver" }
			};
			
			if (fbChallenge.isSender)
			{
				// Only senders report a placement.
				paramsDict.Add("placement", fbChallenge.placement);
			}
			else
			{
				// Only receivers report where they were when the challenge arrived and whether it
				// was postponed, so a receiver event has six keys and a sender event five.
				paramsDict.Add("receiver_status", fbChallenge.isOffgame ? "metagame" : "in_match");
				paramsDict.Add("is_postponed", fbChallenge.isPostponed);
			}
			
			return paramsDict;
		}
		
		public static Dictionary<string, object> FacebookFriendStatus(FacebookFriendStatusData fbFriendStatus)
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			// The boolean source is mapped to one of two labels.
			paramsDict.Add( "notification_type", fbFriendStatus.fromNotification ? "remote_notification" : "inside_game" );
			paramsDict.Add( "action_friends_notification", fbFriendStatus.action );
			return paramsDict;
		}
		
		public static Dictionary<string, object> FacebookInviteSent(int countFriends, string placement)
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			paramsDict.Add( "friends_count", countFriends );
			paramsDict.Add( "placement", placement );
			return paramsDict;
		}
		
		public static Dictionary<string, object> FacebookInviteAccepted (int friendsCount, int rewardAmount, string rewardType)
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			paramsDict.Add( "friends_count", friendsCount );
			paramsDict.Add( "reward_amount", rewardAmount );
			paramsDict.Add( "reward_type", rewardType);
			return paramsDict;
		}
		
		public static Dictionary<string, object> Incentivization(IncentivizationData incentivization)
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();
			paramsDict.Add( "placement", incentivization.placement );
			// Any incentive that was not clicked is reported as "dismissed".
			paramsDict.Add( "result", incentivization.isClicked ? "clicked" : "dismissed");
			paramsDict.Add( "type", incentivization.type);
			return paramsDict;
		}

		/// <summary>
		/// Picks the builder by game type: PenaltyKicks goes to MatchEnd_FreeKicks, ShootingRace to
		/// MatchEnd_ShootingRace, and MiniGame or any other type gets an empty dictionary.
		/// </summary>
		public static Dictionary<string, object> MatchEnd(MatchData matchData)
		{
			if (matchData.GameType == GameplayManager.GameType.PenaltyKicks)
			{
				return MatchEnd_FreeKicks(matchData);
			}
			else if (matchData.GameType == GameplayManager.GameType.ShootingRace)
			{
				return MatchEnd_ShootingRace(matchData);
			}
			else if (matchData.GameType == GameplayManager.GameType.MiniGame)
			{
				return new Dictionary<string,object>();
			}
			return new Dictionary<string,object>();
		}

		static Dictionary<string, object> MatchEnd_ShootingRace(MatchData matchData)
		{
			// Only shooting-race counters are set here; the helpers below append match, ball,
			// player, bot and career keys to the same dictionary.
			Dictionary<string,object> paramsDict = new Dictionary<string, object>()
			{
				{ "shots_total", matchData.ShotsDone },
				{ "shots_successful", matchData.TargetHits },
				{ "wall_shots", matchData.WallHits }
			};

			// Helper order sets the order keys are added in; none of the helpers repeats a key set
			// above or by another helper, which Add requires.
			AddGenericMatchData(matchData, paramsDict);
			AddRttStats(paramsDict);
			AddBallsStats(paramsDict);
			AddPlayerStats(paramsDict);
			AddBotMatchParams(matchData, paramsDict);
			AddCareerParams(paramsDict);
			
			return paramsDict;
		}

		static Dictionary<string, object> MatchEnd_FreeKicks(MatchData matchData)
		{
			// Free-kick counters cover the player's own shots, shots received, saves split by shot
			// power, missed saves by reason, and received or saved shots per special move.
			Dictionary<string,object> paramsDict = new Dictionary<string, object>()
			{
				{ "triggered_replays", matchData.TriggeredReplays },
				{ "avg_shot_power", matchData.AvgShotPower },
				
				{ "shots_total", matchData.ShotsDone },
				{ "shots_inside_barrier", matchData.ShotsInsideGoalArea },
				{ "shots_successful", matchData.GoalsScored },
				
				{ "shots_received", matchData.ShotsReceived },
				{ "shots_received_high_power", matchData.ShotsReceived_HiPower },
				{ "shots_received_low_power", matchData.ShotsReceived_LowPower },
				
				{ "successful_saves", matchData.SavedShots },
				{ "successful_saves_high_power", matchData.SavedShotsHiPower },
				{ "successful_saves_low_power", matchData.SavedShotsLowPower },
				{ "too_early_saves", matchData.MissedSaves_TooEarly },
				{ "too_late_saves", matchData.MissedSaves_TooLate },
				{ "wrong_altitude_saves", matchData.MissedSaves_WrongAlitude },
				{ "wrong_direction_saves", matchData.MissedSaves_WrongDirection },
				
				{ "shots_received_fake_left", matchData.GetReceivedShotsByMove(Soccer.Soccer.specialMoves.left_right) },
				{ "shots_received_fake_shot", matchData.GetReceivedShotsByMove(Soccer.Soccer.specialMoves.stop_fake) },
				{ "shots_received_panenka", matchData.GetReceivedShotsByMove(Soccer.Soccer.specialMoves.panenka ) },
				{ "shots_received_rabona", matchData.GetReceivedShotsByMove(Soccer.Soccer.specialMoves.rabona) },
				
				{ "successful_saves_fake_left", matchData.GetSavedShotsByMove( Soccer.Soccer.specialMoves.left_right ) },
				{ "successful_saves_fake_shot", matchData.GetSavedShotsByMove(Soccer.Soccer.specialMoves.stop_fake) },
				{ "successful_saves_panenka", matchData.GetSavedShotsByMove(Soccer.Soccer.specialMoves.panenka) },
				{ "successful_saves_rabona", matchData.GetSavedShotsByMove(Soccer.Soccer.specialMoves.rabona) }
			};

			// Same helper sequence as the shooting-race builder, so both match-end events share
			// the generic, ball, player, bot and career keys.
			AddGenericMatchData(matchData, paramsDict);
			AddRttStats(paramsDict);
			AddBallsStats(paramsDict);
			AddPlayerStats(paramsDict);
			AddBotMatchParams(matchData, paramsDict);
			AddCareerParams(paramsDict);

			return paramsDict;
		}

		static void AddRttStats(Dictionary<string, object> paramsDict)
		{
		}

		static void AddGenericMatchData(MatchData matchData, Dictionary<string, object> paramsDict)
		{
			paramsDict.Add( "match_id", matchData.MatchId );
			// For bot matches the key holds the bot's motivation value; otherwise it holds the
			// string "no".
			paramsDict.Add( "is_c_match", matchData.IsBotMatch ? matchData.BotMotivation : "no" );
			paramsDict.Add( "is_career_match", GameManager.isInCareerMode );
			paramsDict.Add( "is_cup_event_match", GameManager.isInSpecialEventMode );
			// The equipped skin is looked up when the event is built, so it reflects the skin
			// equipped at match end.
			paramsDict.Add( "skin_id", SoccerAnalyticsEvents.Instance.GetEquippedSkin(true) );
		}

		static void AddBallsStats(Dictionary<string, object> paramsDict)
		{
			// Reads the ball currently selected in BallsManager, so the stats describe that ball
			// at the moment the event is built.
			BallObj currentBall = Manager<BallsManager>.Get().CurrentBall;
			// The ball id is sent as a string; the three skill values are added as they come from
			// the ball.
			paramsDict.Add( "ball_id", currentBall.ID.ToString() );
			paramsDict.Add( "ball_accuracy", currentBall.SkillAccuracy );
			paramsDict.Add( "ball_curve", currentBall.SkillCurve );
			paramsDict.Add( "ball_power", currentBall.SkillPower );
		}
		
		static void AddPlayerStats(Dictionary<string, object> paramsDict)
		{
			// Four skill levels are looked up one by one by type; the GLOVES skill is reported
			// under the key player_goal_keeping.
			paramsDict.Add( "player_accuracy", SkillsManager.Instance.GetSkillByType(SkillTypes.ACCURACY).Level );
			paramsDict.Add( "player_curve", SkillsManager.Instance.GetSkillByType(SkillTypes.CURVE).Level );
			paramsDict.Add( "player_power", SkillsManager.Instance.GetSkillByType(SkillTypes.POWER).Level );
			paramsDict.Add( "player_goal_keeping", SkillsManager.Instance.GetSkillByType(SkillTypes.GLOVES).Level );
		}
		
		static void AddBotMatchParams(MatchData matchData, Dictionary<string, object> paramsDict)
		{
			// Bot keys are added only for bot matches, so events from other matches carry neither
			// c_difficulty nor c_points.
			if (matchData.IsBotMatch)
			{
				paramsDict.Add( "c_difficulty", FakeServer.Instance.botData.difficulty );
				// The bot's points are read from the in-game page's opponent hit count rather than
				// from MatchData.
				paramsDict.Add( "c_points", UIRoot.Instance.IngamePage.OpponentHits );
			}
		}

		static void AddCareerParams(Dictionary<string,object> paramsDict)
		{
			// Career keys appear only while GameManager reports career mode.
			if (GameManager.isInCareerMode)
			{
				paramsDict.Add( "career_medal", GetCareeerMedalWon() );
				paramsDict.Add( "career_stage", GameManager.Instance.CurrentCareerStageData.ID );
			}
		}

		/// <summary>
		/// Maps the stars won in the current career stage to a medal name: 0 gives "none", 1
		/// "bronze", 2 "silver", 3 "gold"; any other count gives an empty string.
		/// </summary>
		static string GetCareeerMedalWon()
		{
			int currentStars = GameManager.Instance.CurrentCareerStageData.starsWon;
			switch (currentStars)
			{
				case 0:
					return "none";
				case 1:
					return "bronze";
				case 2:    
					return "silver";
				case 3:
					return "gold";
			}
			return string.Empty;
		}

		public static Dictionary<string, object> ShopVisit( ShopVisitData shopVisit )
		{
			// Duration, placement and entry section are always present; the two purchase-id lists
			// are added only when they hold entries.
			Dictionary<string, object> paramsDict = new Dictionary<string, object>()
			{
				{ "duration", Mathf.RoundToInt(shopVisit.Duration) },
				{ "placement", shopVisit.Origin },
				{ "section_entry", shopVisit.SectionEntry}
			};

			// An empty list leaves the key out entirely rather than sending an empty list.
			if( shopVisit.InAppPurchaseEventIds.Count > 0 )
			{
				paramsDict.Add( "in_app_purchase_event_ids", shopVisit.InAppPurchaseEventIds );
			}

			if( shopVisit.VirtualPurchaseEventIds.Count > 0 )
			{
				paramsDict.Add( "virtual_purchase_event_ids", shopVisit.VirtualPurchaseEventIds );
			}

			return paramsDict;
		}

		public static Dictionary<string, object> MatchPractice( PracticeData practiceData )
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>()
			{
				{ "duration", Mathf.RoundToInt(practiceData.Duration) },
				{ "skin_id", SoccerAnalyticsEvents.Instance.GetEquippedSkin(true) }
			};

			return paramsDict;
		}

		public static Dictionary<string, object> Offer( string promoSystemId, string promoId, string origin,
		                                                bool wasDismissed, bool wasPurchased )
		{
			// The promo's remaining badge time decides whether the offer counts as timed.
			float timeLeft = SoccerPromotions.Instance.GetBadgeRemainingTimeForPromo(promoSystemId,
			                                                                         promoId);

			// Only a strictly positive remaining time marks the offer as timed; zero or a negative
			// value counts as not timed.
			bool wasTimed = timeLeft > 0;

			Dictionary<string, object> paramsDict = new Dictionary<string, object>()
			{
				{ "offer_id", promoId },
				{ "placement", origin },
				{ "player_level", PlayerData.Instance.userData.level },
				{ "purchased", wasPurchased },
				{ "result", wasDismissed ? "dismissed" : "clicked" },
				{ "timed", wasTimed }
			};

			// time_left appears only for timed offers and is rounded to an int; for example, 90.4
			// seconds left gives timed true and time_left 90.
			if( wasTimed )
			{
				paramsDict.Add( "time_left", Mathf.RoundToInt(timeLeft) );
			}

			return paramsDict;

		}

		public static Dictionary<string, object> CareerLevelUp( int currentLevel )
		{
			// player_level comes from the player's data while career_level is the value passed in,
			// so the two can differ.
			Dictionary<string, object> paramsDict = new Dictionary<string, object>()
			{
				{ "player_level", PlayerData.Instance.userData.level },
				{ "career_level", currentLevel },
				{ "number_medals", CareerManager.Instance.GetPlayerStars() }
			};

			return paramsDict;
		}

		public static Dictionary<string, object> CupEventStart( CupEventData cupEventData )
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();

			// The shared cup keys are added before the action-specific ones, so these builders
			// must not add cup_event_id, attempt_count or player_level again.
			AddGenericCupEventData( cupEventData, paramsDict );

			paramsDict.Add( "action", "start" );
			// A free start is reported as "free" with no reference id; a paid start also links the
			// virtual purchase event that paid the entry fee.
			if( cupEventData.StartedForFree )
			{
				paramsDict.Add( "type", "free" );
			}
			else
			{
				paramsDict.Add( "type", "entry_fee" );
				paramsDict.Add( "ref_event_id", cupEventData.VirtualPurchaseEventId.ToString() );	
			}

			return paramsDict;
		}

		public static Dictionary<string, object> CupEventMatch( CupEventData cupEventData )
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();

			AddGenericCupEventData( cupEventData, paramsDict );

			paramsDict.Add( "action", "match" );
			paramsDict.Add( "type", cupEventData.IsFreeKicks ? "free_kicks" : "shooting_race" );
			// For a match action, ref_event_id holds the match id, unlike the start action where
			// it holds the purchase event id.
			paramsDict.Add( "ref_event_id", cupEventData.MatchId );

			paramsDict.Add( "current_stage", cupEventData.CurrentStage );
			paramsDict.Add( "result", cupEventData.Won ? "won" : "lost" );

			// cup_won appears only when a cup was won; a WonCup value other than Bronze, Silver or
			// Gold keeps the label "none".
			if( cupEventData.WonCup != SpecialEventCup.None )
			{
				string cupString = "none";

				switch( cupEventData.WonCup )
				{
					case SpecialEventCup.Bronze:
						cupString = "bronze";
						break;
					case SpecialEventCup.Silver:
						cupString = "silver";
						break;
					case SpecialEventCup.Gold:
						cupString = "gold";
						break;
				}

				paramsDict.Add( "cup_won", cupString );
			}

			return paramsDict;
		}

		public static Dictionary<string, object> CupEventEnd( CupEventData cupEventData )
		{
			Dictionary<string, object> paramsDict = new Dictionary<string, object>();

			AddGenericCupEventData( cupEventData, paramsDict );

			paramsDict.Add( "action", "end" );
			paramsDict.Add( "current_stage", cupEventData.CurrentStage );
			paramsDict.Add( "result", cupEventData.Won ? "won" : "lost" );

			return paramsDict;
		}

		/// <summary>
		/// Adds the three keys common to start, match and end events; player_level is read from the
		/// current player data, not from the cup event.
		/// </summary>
		private static void AddGenericCupEventData( CupEventData cupEventData, 
		                                            Dictionary<string, object> paramsDict )
		{
			paramsDict.Add( "cup_event_id", cupEventData.EventId );
			paramsDict.Add( "attempt_count", cupEventData.AttemptsCount );
			paramsDict.Add( "player_level", PlayerData.Instance.userData.level );
		}

		public static Dictionary<string, object> Tutorial( TutorialData tutorialData )
		{
			// Result and step are always set; extra_data holds different content depending on the
			// tutorial step.
			Dictionary<string, object> paramsDict = new Dictionary<string, object>()
			{
				{ "result", tutorialData.result },
				{ "tutorial_step", tutorialData.State }
			};

			// On a shooting-race step extra_data is the count of wrong shots as a string.
			if( tutorialData.IsShootingRaceTutorialStep() )
			{
				paramsDict.Add( "extra_data", tutorialData.wrongShots.ToString() );
			}
			// On a bag-opened step extra_data tells whether the user paid or waited;
			// Dictionary.Add throws on a repeated key, so a step for which both checks return true
			// would throw here.
			if( tutorialData.IsBagOpenedTutorialStep() )
			{
				paramsDict.Add( "extra_data", tutorialData.userPaid ? "user_paid" : "waited" );
			}

			return paramsDict;
		}

		public static Dictionary<string, object> VideoAds( VideoAdsEventData videoAdsData )
		{
			// The watch-or-skip choice, placement and both wallet balances are always present;
			// result is added below only when a video was requested.
			Dictionary<string,object> paramsDict = new Dictionary<string,object>()
			{
				{ "popup_action", videoAdsData.VideoWasRequested ? "watch" : "skip" },
				{ "placement", VideoAdsPlacementToString(videoAdsData) },
				{ "wallet_cash", videoAdsData.WalletHardCurrency },
				{ "wallet_coins", videoAdsData.WalletSoftCurrency }
			};

			// A skipped popup has no result key; a requested video gets one only when Result is
			// one of the four listed values.
			if( videoAdsData.VideoWasRequested )
			{
				switch( videoAdsData.Result )
				{
				case VideoAdsEventData.VideoResult.Success:
					paramsDict.Add( "result", "success" );
					break;
				case VideoAdsEventData.VideoResult.Skipped:
					paramsDict.Add( "result", "skipped" );
					break;
				case VideoAdsEventData.VideoResult.NotAvailable:
					paramsDict.Add( "result", "not_available" );
					break;
				case VideoAdsEventData.VideoResult.NotProposable:
					paramsDict.Add( "result", "not_proposable" );
					break;
				}
			}

			return paramsDict;
		}

		/// <summary>
		/// Only the FreeCoins and CareerLife placements have labels; any other placement is
		/// reported as an empty string.
		/// </summary>
		static string VideoAdsPlacementToString( VideoAdsEventData videoAdsData )
		{
			switch (videoAdsData.Placement)
			{
				case SoccerVideoAds.Placement.FreeCoins:
					return "free_coins";
				case SoccerVideoAds.Placement.CareerLife:
					return "career_life";
			}

			return string.Empty;
		}

		public static Dictionary<string, object> Achievement( AchievementData achievementData )
		{
			// The reward currency boolean is turned into "cash" or "coins", the same labels the
			// upgrade event uses.
			Dictionary<string,object> paramsDict = new Dictionary<string, object>()
			{
				{ "action", achievementData.action },
				{ "achievement_id", achievementData.achievementId },
				{ "reward_amount", achievementData.rewardAmount },
				{ "reward_type", achievementData.isHardCurrency ? "cash" : "coins" }
			};

			return paramsDict;
		}

		public static void LogParamsDict( Dictionary<string,object> paramsDict )
		{
		}

		public static Dictionary<string, object> GiftAction_Sending( GiftingData giftingData )
		{
			// Every gift action starts from the shared inbox counts and placement, then adds its
			// own action label and counters.
			Dictionary<string, object> paramsDict = CreateGiftActionRequiredData( giftingData );
			paramsDict.Add( "gift_action", "sent" );
			// Sent gifts are split into three counts by recipient kind, matching the three inbox
			// counts in the shared data.
			paramsDict.Add( "count_friend", giftingData.NumGiftsSentToFriends );
			paramsDict.Add( "count_fake_player",  giftingData.NumGiftsSentToSuggestedFriends );
			paramsDict.Add( "count_fake_non_player",  giftingData.NumGiftsSentToSuggestedInvitableFriends );

			return paramsDict;
		}

		public static Dictionary<string, object> GiftAction_AcceptingFromFriends(GiftingData giftingData )
		{
			Dictionary<string, object> paramsDict = CreateGiftActionRequiredData( giftingData );
			paramsDict.Add( "gift_action", "accepted" );
			paramsDict.Add( "gift_type", "from_friend" );
			// Gifts accepted from friends report a count and a coin total, both taken from the
			// friend-gift counters.
			paramsDict.Add( "count_friend", giftingData.NumGiftsAccepted );
			paramsDict.Add( "total_coins", giftingData.AmountOfAcceptedGifts );
			
			return paramsDict;
		}

		public static Dictionary<string, object> GiftAction_AcceptingFree( GiftingData giftingData )
		{
			Dictionary<string, object> paramsDict = CreateGiftActionRequiredData( giftingData );
			paramsDict.Add( "gift_action", "accepted" );
			paramsDict.Add( "gift_type", "free" );
			// Free gifts reuse the count_friend and total_coins keys but fill them from the
			// free-gift counters.
			paramsDict.Add( "count_friend", giftingData.NumFreeGiftsAccepted );
			paramsDict.Add( "total_coins", giftingData.AmountOfAcceptedFreeGifts );
			
			return paramsDict;
		}

		public static Dictionary<string, object> GiftAction_Requesting( GiftingData giftingData )
		{
			Dictionary<string, object> paramsDict = CreateGiftActionRequiredData( giftingData );
			paramsDict.Add( "gift_action", "request" );
			// A request event reports how many friends were asked and adds no gift_type.
			paramsDict.Add( "count_friend", giftingData.NumRequestedFriends );
			
			return paramsDict;
		}

		public static Dictionary<string, object> GiftAction_AcceptingRequests( GiftingData giftingData )
		{
			Dictionary<string, object> paramsDict = CreateGiftActionRequiredData( giftingData );
			paramsDict.Add( "gift_action", "accepted-request" );
			paramsDict.Add( "count_friend", giftingData.NumAcceptedRequestsFromFriends );
			
			return paramsDict;
		}

		public static Dictionary<string, object> GiftAction_None( GiftingData giftingData )
		{
			Dictionary<string, object> paramsDict = CreateGiftActionRequiredData( giftingData );
			// Used when no gift action took place, so the event carries only the shared data and
			// the "none" label.
			paramsDict.Add( "gift_action", "none" );
			return paramsDict;
		}

		private static Dictionary<string,object> CreateGiftActionRequiredData( GiftingData giftingData )
		{
			// The inbox counts are taken from the gifting data before the action, as the key names
			// with "prev" show.
			Dictionary<string,object> paramsDict = new Dictionary<string, object>()
			{
				{ "count_prev_inbox", giftingData.NumFriendsInInbox },
				{ "count_prev_inbox_fake_player", giftingData.NumSuggestedFriendsinInbox },
				{ "count_prev_inbox_fake_non_player", giftingData.NumSuggestedInvitableFriendsInInbox }
			};

			// placement is added only for the play, send-gift and inbox sections; any other
			// section leaves the key out.
			switch( giftingData.LastPlayWithFriendsSection )
			{
				case UIPlayWithFriendsPage.Sections.playSection:
					paramsDict.Add( "placement", "ChallengeSection" );
					break;
				case UIPlayWithFriendsPage.Sections.sendGiftSection:
					paramsDict.Add( "placement", "GiftsSection" );
					break;
				case UIPlayWithFriendsPage.Sections.inboxSection:
					paramsDict.Add( "placement", "InboxSection" );
					break;
			}
			
			return paramsDict;
		}

		public static Dictionary<string,object> PomRewardRedeemed( string promoId )
		{
			// Starts at zero so time_left is still sent when the promotions singleton is missing.
			float timeLeft = 0f;
			
			// Unlike Offer, this builder checks that the promotions singleton exists before
			// reading the remaining time.
			if( SoccerPromotions.Instance != null )
			{
				timeLeft = SoccerPromotions.Instance
											.GetBadgeRemainingTimeForPromo("Pom", promoId);
				// A negative remaining time is clamped to zero; for example, -5.2 becomes 0, while
				// 30.7 stays and is rounded to 31 below.
				if( timeLeft < 0f )
				{
					timeLeft = 0f; 
				}
			}
			
			// time_left is always present here, unlike Offer, which adds it only for timed promos.
			Dictionary<string,object> paramsDict = new Dictionary<string,object>()
			{
				{ "prize_id", promoId },
				{ "prize_reason", "POM" },
				{ "time_left", Mathf.RoundToInt(timeLeft) }
			};

			return paramsDict;
		}
	}
}
