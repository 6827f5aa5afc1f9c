/*
 * Runs the in-match chat menu. Setup decides whether chat is available at all. OnChatShowClick
 * builds paged boxes of UIChatBaloon items (three per box) and page-indicator points on first use,
 * then fills them with the phrases for the current gameplay and the emoticon sprites. ShowChat
 * plays a chat on the player's UIChat and closes the menu, while opponent chats pass through
 * ChatManager's filter first. The scroller's item-changed signal keeps the indicator points in
 * step.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class UIChatMenu : MonoBehaviour
{
    public GameObject ChatRoot;
    public GameObject ChatBoxPrefab;
    public GameObject ChatBalloonPrefab;
    public GameObject ChatPointPrefab;
    public Transform chatPointsRoot;
    public ScrollerController chatScrollerController;
    public Transform chatScrollerContentTransform;
    public Image[] emoticons;


    [SerializeField] private UIChat playerChatGo = null;
    [SerializeField] private UIChat opponentChatGo = null;

    [SerializeField] private GameObject ChatMenuGo = null;
    [SerializeField] public GameObject btShowChat = null;

    /// <summary>
    /// Set on the first OnChatShowClick; boxes, balloons and points are created only then and
    /// reused afterwards.
    /// </summary>
    private bool chatInitialized = false;

    private List<UIChatBaloon> baloons = new List<UIChatBaloon>();

    public void Setup( bool forceChatDisabled )
    {
        ChatRoot.SetActive(ChatManager.LOCAL_CHAT_ENABLED);
        // Chat stays off when forced off, when it is disabled in ChatManager, or before the
        // OpenTimedBagsTutorial state is done. Otherwise both chat views are shown empty, and the
        // menu and its button start hidden.
        if ( forceChatDisabled || !ChatManager.LOCAL_CHAT_ENABLED || !Manager<TutorialManager>.Get().GetStateDone( typeof(OpenTimedBagsTutorial) ) )
        {
            SetActiveChatElements(false);
        }
        else
        {
            playerChatGo.gameObject.SetActive( true );
            opponentChatGo.gameObject.SetActive( true );
            
            ChatMenuGo.SetActive(false);
            btShowChat.SetActive(false);
            
            playerChatGo.Clear();
            opponentChatGo.Clear();
        }
    }

    public void SetActiveChatElements( bool active )
    {
        ChatMenuGo.SetActive(active);
        btShowChat.SetActive(active);
        playerChatGo.gameObject.SetActive( active );
        opponentChatGo.gameObject.SetActive( active );
    }

    public void ShowChat(GameManager.PlayerRole ePlayer, ChatManager.ChatIDs eChat )
    {
        if ( !ChatManager.LOCAL_CHAT_ENABLED )
        {
            return;
        }
        if (ePlayer == GameManager.PlayerRole.Player)
        {
            GameAudioManager.Instance.PlaySound("baloon_want_to_play");
            playerChatGo.Chat(eChat);
            // Closing the menu here also brings back the show-chat button.
            OnChatHideClick();
        }
        else
        {
            GameAudioManager.Instance.PlaySound("baloon_rematch_yes");
            // The opponent's ID goes through GetFilteredChatId before display; the player's own ID
            // is shown as is.
            opponentChatGo.Chat(Manager<ChatManager>.Get().GetFilteredChatId(eChat));
        }
    }

    public void SetChatButtonActive(bool active)
    {
        btShowChat.SetActive( ChatManager.LOCAL_CHAT_ENABLED && active);
    }

    /// <summary>
    /// Each indicator child is expected to have "on" and "off" children, and only the child at idx
    /// shows "on".
    /// </summary>
    public void UpdateChatPoints(int idx)
    {
        for(int i = 0, totElem = chatPointsRoot.childCount; i < totElem; i++)
        {
            bool on = idx == i;
            chatPointsRoot.GetChild(i).Find("on").gameObject.SetActive(on);
            chatPointsRoot.GetChild(i).Find("off").gameObject.SetActive(!on);
        }
    }

    /// <summary>
    /// Chat Button pressed
    /// </summary>
    public void OnChatShowClick()
    {
        if ( !ChatManager.LOCAL_CHAT_ENABLED )
        {
            return;
        }
        GameAudioManager.Instance.PlaySound("click");
        
        GameManager.GameplayTypes gameplay = GameManager.Instance.CurrentGameplay;
        ChatManager.ChatCategories category = gameplay == GameManager.GameplayTypes.Penaltykick ? ChatManager.ChatCategories.penalty_chat : ChatManager.ChatCategories.freekick_chat;
        List<string> phrases = Manager<ChatManager>.Get().GetPhrasesList(category);
        
        //Create pages for the chat list
        if(!chatInitialized)
        {
            chatInitialized = true;
            int chatsPerPage = 3;
            int counter = 1;
            int pages = 1;
            GameObject chatBox = Instantiate(ChatBoxPrefab) as GameObject;
            chatBox.name = "chatBox_" + pages;
            chatBox.transform.SetParent(chatScrollerContentTransform, false);
            RectTransform chatTrans = chatBox.GetComponent<RectTransform>();
            chatTrans.anchoredPosition = Vector2.zero;
            chatTrans.localScale = Vector3.one;
            
            // counter counts balloons in the current box starting at 1, and a new box opens when
            // it exceeds 3. With 7 phrases this gives boxes of 3, 3 and 1, pages = 3 and two
            // points, because points are only added for boxes after the first.
            for ( int i = 0; i < phrases.Count; i++ )
            {
                if(counter > chatsPerPage)
                {
                    pages++;
                    counter = 1;
                    //Create New Box
                    chatBox = Instantiate(ChatBoxPrefab) as GameObject;
                    chatBox.name = "chatBox_" + pages;
                    chatBox.transform.SetParent(chatScrollerContentTransform, false);
                    chatTrans = chatBox.GetComponent<RectTransform>();
                    chatTrans.anchoredPosition = Vector2.zero;
                    chatTrans.localScale = Vector3.one;
                    
                    //Create New Point
                    GameObject chatPoint = Instantiate(ChatPointPrefab) as GameObject;
                    chatPoint.name = "chatPoint_" + (pages - 1);
                    chatPoint.transform.SetParent(chatPointsRoot, false);
                }
                
                GameObject chatGo = Instantiate(ChatBalloonPrefab) as GameObject;
                UIChatBaloon chat = chatGo.GetComponent<UIChatBaloon>();
                chatGo.name = "ChatBalloon_" + i;
                chatGo.transform.SetParent(chatBox.transform, false);
                
                counter++;
                
                baloons.Add(chat);
            }

            chatScrollerController.Init(-1);
            // Dragging is limited to indices 0 through pages - 2, never below 0; with pages = 3
            // the maximum is 1.
            chatScrollerController.SetupMinMaxDragIdx(0, Mathf.Max(0, pages - 2));
            chatScrollerController.SetScrollActualItemIdx(0);
            
            // Indicator points are shown only when there are more than two pages.
            chatPointsRoot.gameObject.SetActive(pages > 2);
            if(chatPointsRoot.gameObject.activeSelf)
            {
                UpdateChatPoints(0);
            }
        }

        //Set Chat Texts
        for ( int i = 0; i < phrases.Count; i++ )
        {
            // Enum.Parse throws if a phrase is not a ChatIDs name, so every phrase from
            // GetPhrasesList must match one.
            baloons[i].ChatID = (ChatManager.ChatIDs)Enum.Parse(typeof(ChatManager.ChatIDs),phrases[i]);
            baloons[i].SetText();
        }

        //Set emoitcons images
        for(int i = 0, i_max = emoticons.Length; i < i_max; i++)
        {
            // Emoticon images are filled in order with sprites named "emoticon_1", "emoticon_2"
            // and so on.
            emoticons[i].sprite = Manager<UIData>.Get().GetEmoticon("emoticon_" + (i+1));
            emoticons[i].SetNativeSize();
        }

        // Restart animation
        ChatMenuGo.SetActive(false);
        ChatMenuGo.SetActive(true);
        btShowChat.SetActive(false);
    }

    /// <summary>
    /// Chat Menu Close pressed
    /// </summary>
    public void OnChatHideClick()
    {
        if ( !ChatManager.LOCAL_CHAT_ENABLED )
        {
            return;
        }
        GameAudioManager.Instance.PlaySound("click");

        ChatMenuGo.SetActive(false);
        btShowChat.SetActive(true);
    }

    void Signal_OnChatScrollerItemChanged(int idx)
    {
        UpdateChatPoints(idx);
    }
}
