/*
 * A tappable chat balloon that shows the localized phrase for its ChatID. When tapped, it sends
 * that chat to the server and shows it as the player's own chat on the reward page's chat menu.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

/// <summary>
/// Chat managed character
/// </summary>
public class UIChatBaloon : MonoBehaviour
{
    private ChatManager.ChatCategories ChatCategory;
    public ChatManager.ChatIDs ChatID = ChatManager.ChatIDs.invalid;

    [SerializeField] Text BalloonText = null;  // Chat visual (text)

    private void OnEnable()
    {    
        // The category is worked out on each enable. IDs whose lower-case name starts with
        // "emoticon" are emoticons; all others follow the current gameplay, with Penaltykick
        // giving penalty_chat and anything else freekick_chat.
        if(ChatID.ToString().ToLower().StartsWith("emoticon"))
        {
            ChatCategory = ChatManager.ChatCategories.emoticon;
        }
        else
        {
            ChatCategory = GameManager.Instance.CurrentGameplay == GameManager.GameplayTypes.Penaltykick ? ChatManager.ChatCategories.penalty_chat : ChatManager.ChatCategories.freekick_chat;
        }
        
        if(ChatCategory != ChatManager.ChatCategories.emoticon)
        {
            SetText();
        }
    }

    public void SetText()
    {
        String locId = ChatID.ToString().ToLower();
        String chat = LocalizationManager.Instance.GetLocaleString(locId);
        BalloonText.text = chat;
    }

    /// <summary>
    /// Chat balloon pressed
    /// </summary>
    public void OnBalloonClick()
    {
        ServerConnection.Instance.SendChat(ChatID,ChatCategory);
        UIRoot.Instance.RewardPage.chatMenu.ShowChat(GameManager.PlayerRole.Player, ChatID);
    }
}
