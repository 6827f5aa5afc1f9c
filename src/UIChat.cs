using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Chat managed character
/// </summary>
public class UIChat : MonoBehaviour
{   
    [SerializeField] GameObject Chats = null;
    [SerializeField] GameObject Emoticons = null;

    [SerializeField] Image EmoticonsIcon = null;   // Emoticon visual
    [SerializeField] Text ChatText = null;  // Chat visual (text)

    [SerializeField] Animation ChatsAnim = null;
    [SerializeField] Animation EmoticonsAnim = null;

    void Start()
    {
        Clear();
    }

    /// <summary>
    /// Clear chat
    /// </summary>
    public void Clear()
    {
        Chats.SetActive(false);
        Emoticons.SetActive(false);
    }

    /// <summary>
    /// Chat
    /// </summary>
    public void Chat(ChatManager.ChatIDs eChat)
    {
        if (eChat == ChatManager.ChatIDs.invalid)	return;

        // Both bubbles are hidden first, so only one of them is ever visible after a chat.
        Chats.SetActive(false);
        Emoticons.SetActive(false);

        // Any id whose enum name contains "emoticon" is shown as an icon, looked up by that same
        // name. All other ids are localised text.
        if(eChat.ToString().Contains("emoticon"))
        {
            Emoticons.SetActive(true);

            EmoticonsIcon.sprite = Manager<UIData>.Get().GetEmoticon(eChat.ToString());
            EmoticonsIcon.SetNativeSize();   // This ensures the original image size (instead of the Question mark), but it doesn't take into account LowRes correction, which "halves" the Sprite's original size
            
            // The animation is reset before Play so that a repeated chat restarts it from the
            // beginning.
            GameUtils.Reset(EmoticonsAnim);
            EmoticonsAnim.Play();
        }
        else
        {
            string locId = eChat.ToString();
            if(!ChatManager.chatForSpecificGameplay)
            {
                // When chats are not gameplay-specific, every "sr" in the key is replaced by "fk".
                locId = locId.Replace("sr","fk");
            }
            
            string chat = LocalizationManager.Instance.GetLocaleString(locId);
            
            Chats.SetActive(true);
            ChatText.text = chat;

            GameUtils.Reset(ChatsAnim);
            ChatsAnim.Play();
        }
    }
}
