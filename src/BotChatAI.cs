using System;
using System.Collections.Generic;
using UnityEngine;

public class BotChatAI : MonoBehaviour
{
    const int kMaxMessages = 2;
    const float kEmoticonChance = 0.3f;

    int lastPlayerMessage;
    int messagesSent;
    float responseTime;
    float spontaneousTime;

    public bool CanBotChat
    {
        get
        {
            if (messagesSent >= kMaxMessages)
                return false;
            if (responseTime >= 0f)
                return Time.time >= responseTime;
            return messagesSent == 0 && Time.time >= spontaneousTime;
        }
    }

    public void Initialize()
    {
        lastPlayerMessage = (int)ChatManager.ChatIDs.invalid;
        messagesSent = 0;
        responseTime = -1f;
        spontaneousTime = Time.time + UnityEngine.Random.Range(3f, 8f);
    }

    public void SetLastPlayerMessage(int chatMessage)
    {
        lastPlayerMessage = chatMessage;
    }

    public void SetResponseTimer()
    {
        responseTime = Time.time + UnityEngine.Random.Range(1f, 3f);
    }

    public soccer.chat_message_notification GetChatMessage(GameManager.GameplayTypes gameplay, bool botWon)
    {
        bool answerWithEmoticon = lastPlayerMessage >= (int)ChatManager.ChatIDs.emoticon_1;
        ChatManager.ChatCategories category;
        if (answerWithEmoticon || UnityEngine.Random.value < kEmoticonChance)
            category = ChatManager.ChatCategories.emoticon;
        else
            category = gameplay == GameManager.GameplayTypes.TargetRace ? ChatManager.ChatCategories.chat_sr : ChatManager.ChatCategories.chat_fk;

        List<string> phrases = Manager<ChatManager>.Get().GetPhrasesList(category);
        responseTime = -1f;
        if (phrases.Count == 0)
            return null;

        ChatManager.ChatIDs chatId = (ChatManager.ChatIDs)Enum.Parse(typeof(ChatManager.ChatIDs), phrases[UnityEngine.Random.Range(0, phrases.Count)]);
        messagesSent++;
        lastPlayerMessage = (int)ChatManager.ChatIDs.invalid;

        soccer.chat_message_notification message = new soccer.chat_message_notification();
        message.message_category = (int)category;
        message.message_type = (int)chatId;
        return message;
    }
}
