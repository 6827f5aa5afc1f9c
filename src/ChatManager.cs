/*
 * Runs the in-match quick chat: it loads static enable flags from configuration, decides per match
 * whether chat is allowed, blocks some received chat IDs after a game ends, and drives a bot chat
 * component. InitializeRewardChat reads the flags that RefreshActiveFlags sets, so the refresh has
 * to run first. In bot matches, Update polls the bot each frame while the reward page is shown and
 * sends its messages through the server connection until the player asks for a rematch.
 */
using System;
using System.Collections.Generic;

using UnityEngine;



public class ChatManager : Manager<ChatManager> {

    public static bool CHAT_ENABLED = true; // only challenge game
    public static bool LOCAL_CHAT_ENABLED = true; // any game mode
    public static bool chatOnlyForFriends = false;
    public static bool chatForSpecificGameplay = false;
    public static bool noDerisionFilterActive = true;

    /// <summary>
    /// Values 11 and 22 each have two names, so lookups by value match both the chat_ and the _chat
    /// names.
    /// </summary>
    public enum ChatCategories {
        chat_fk = 11,
        chat_sr = 22,
        emoticon = 33,
        penalty_chat = chat_fk, freekick_chat = chat_sr
    }

    /// <summary>
    /// GetPhrasesList groups these IDs by whether their names contain a category name.
    /// </summary>
    public enum ChatIDs {
        invalid = -1,
        chat_fk_1 = 1,
        chat_fk_2 = 2,
        chat_fk_3 = 3,
        chat_fk_4 = 4,
        chat_fk_5 = 5,
        chat_fk_6 = 6,
        chat_sr_1 = 51,
        chat_sr_2 = 52,
        chat_sr_3 = 53,
        chat_sr_4 = 54,
        chat_sr_5 = 55,
        chat_sr_6 = 56,
        emoticon_1 = 100,
        emoticon_2 = 101,
        emoticon_3 = 102,
        emoticon_4 = 103,
        emoticon_5 = 104

    }

    UIManager uiMng;
    bool rematchPlayerRequested = false;
    BotChatAI botChatAI= null;




    /// <summary>
    /// Returns invalid only when the filter is on, the game has an end status other than none, the
    /// opponent is not a friend, and the ID is in the configured forbidden list; otherwise the ID
    /// passes through unchanged.
    /// </summary>
    public ChatIDs GetFilteredChatId(ChatIDs receivedChatId) {

        if (!noDerisionFilterActive) {
            return receivedChatId;
        }
        if (ServerConnection.Instance.CurrentEndGameStatus.status == soccer.end_game_status.none) {
            return receivedChatId;
        } else {
            // Can chat with friends always
            bool playingVsFriend = Manager<PlayWithFriendsManager>.Get().GetFriend(TurnManager.Instance.OpponentId) != null;
            if (playingVsFriend) {
                return receivedChatId;
            }
            int[] forbiddenChatIds = ConfigurationManager.Instance.NoDerisionChat();
            if (forbiddenChatIds != null && forbiddenChatIds.Length > 0) {
                if (Array.Exists(forbiddenChatIds, e => e == (int)receivedChatId)) {
                    return ChatIDs.invalid;
                }
                return receivedChatId;

            } else {
                return receivedChatId;
            }
        }
    }

    public void RefreshActiveFlags() {
        CHAT_ENABLED = ConfigurationManager.Instance.MiniChatEnabled();
        chatOnlyForFriends = ConfigurationManager.Instance.MiniChatEnabledForFriendsOnly();
        noDerisionFilterActive = ConfigurationManager.Instance.NoDerisionChatEnabled();
    }


	public void InitializeRewardChat() {

		// Resets the per-match flag from the global one so the friends-only rule is applied fresh
		// each time.
		LOCAL_CHAT_ENABLED = CHAT_ENABLED;
		bool playingVsFriend = Manager<PlayWithFriendsManager>.Get().GetFriend(TurnManager.Instance.OpponentId) != null;
        if (chatOnlyForFriends) {
            LOCAL_CHAT_ENABLED = playingVsFriend;
        }
	
        if (!LOCAL_CHAT_ENABLED) {
			return;
		}

        // Bot chat is set up only in bot games that are not the first match after the tutorial; an
        // existing BotChatAI is reused rather than duplicated.
        if (GameManager.BotEnabled && !FakeServer.Instance.firstMatchAfterTutorial) {
            rematchPlayerRequested = false;
            botChatAI = GetComponent<BotChatAI>();
            if (botChatAI == null) {
                botChatAI = gameObject.AddComponent<BotChatAI>();
            }
            botChatAI.Initialize();
		}
	}

    public void NotifyPlayerRematchRequested() {
        rematchPlayerRequested = true;
    }


    /// <summary>
    /// Lets the bot reply to the player's message; does nothing when no bot was set up.
    /// </summary>
    public void NotifyBotChat(int chatMessage) {
        if (botChatAI) {
            botChatAI.SetLastPlayerMessage(chatMessage);
            botChatAI.SetResponseTimer();
        }
    }


    public List<string> GetPhrasesList(ChatCategories cat){
        string[] names  = Enum.GetNames(typeof(ChatIDs));
        List<string> list = new List<string>();

        for(int i = 0; i < names.Length; i++){
            // For chat_fk, the names chat_fk and penalty_chat both parse to 11, so chat_fk_1
            // through chat_fk_6 are collected.
            if (Array.Exists(Enum.GetNames(typeof(ChatCategories)), n => (ChatCategories)Enum.Parse(typeof(ChatCategories), n) == cat && names[i].Contains(n))){
                list.Add(names[i]);
            }
        }

        return list;
    }
		

    void UpdateBotChat() {
        if (!CHAT_ENABLED) {
            return;
        }
        // The bot only chats while the reward page is active.
        if (uiMng.ActivePageName != "RewardPage") {
            return;
        }
        if (!rematchPlayerRequested && botChatAI && botChatAI.CanBotChat) {
            soccer.chat_message_notification chatMessageNotification = botChatAI.GetChatMessage(
                GameManager.Instance.CurrentGameplay,
                !ServerConnection.Instance.CurrentEndGameStatus.GetGameWon());
            
            if (chatMessageNotification != null) {
                ServerConnection.Instance.OnBotChat(chatMessageNotification);
            }
        }            
    }

    //----------------------------------------
    // Unity Methods

    override protected void Awake() {

        base.Awake();
        // Cached here so UpdateBotChat can check the active page every frame.
        uiMng = UIManager.Instance;
    }

    void Update(){
        UpdateBotChat();
    }

}
