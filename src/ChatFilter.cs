/*
 * Turns networked chat entries into lines on the chat UI, and decorates lines that pass through
 * FilterText. In Start, when the shared game data is online, it replays the entries already logged
 * through NetworkLogic_OnChatEntryAdded and then subscribes that handler for new ones. OnDestroy
 * removes the subscription under the same condition. Player text is dropped, censored or posted as
 * typed according to the text chat setting. Join, leave and chat-limit entries become localized
 * lines, posted with type 1 and optional sounds. FilterText maps a numeric type to a color
 * wrapper, a blank line, or, for type 0, a network send.
 */
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using UnityEngine;
using static MilkUIChat;

public class ChatFilter : MonoBehaviour, MilkUIChatFilter
{
    public ClipGroup PlayerLogInSfx;
    public ClipGroup PlayerLogOutSfx;

    private Logic.Mode.FarmWithFriendsGameData persistentGameData;

    /// <summary>
    /// Holds the time of the first handled entry, and is -1 until one arrives. It lets join sounds
    /// be skipped for the backlog replayed in Start.
    /// </summary>
    private float firstMsgTime = -1f;


    private void Awake()
    {
        // Deactivating the object here keeps Start from running, so without a network manager
        // nothing subscribes to chat.
        if (MilkNetworkManager.singleton == null)
        {
            gameObject.SetActive(false);
        }
    }


    // Start is called before the first frame update
    void Start()
    {
        if (MilkNetworkManager.singleton != null)
        {
            persistentGameData = GameManager.GetGameData<FarmWithFriendsGameData>();
            if (persistentGameData != null && persistentGameData.IsOnline)
            {
                foreach (var entry in persistentGameData.NetworkLogic.ChatEntries)
                {
                    NetworkLogic_OnChatEntryAdded(entry);
                }
                persistentGameData.NetworkLogic.OnChatEntryAdded += NetworkLogic_OnChatEntryAdded;
            }
        }
    }

    void NetworkLogic_OnChatEntryAdded(FWFNetworkLogic.ChatEntry entry)
    {
        // Entries replayed in Start all arrive in the same frame and share one Time.time. For
        // example, firstMsgTime = 10 gives a difference of 0 and no join sound, while a later join
        // at 12.5 gives 2.5 > 1 and plays PlayerLogInSfx.
        if (firstMsgTime < 0f)
        {
            firstMsgTime = Time.time;
        }
        switch (entry.msgType)
        {
            case FWFNetworkLogic.ChatMsgTypes.QuickText:
            case FWFNetworkLogic.ChatMsgTypes.Text:
                ChatMsgType messageType;
                // Our own messages and other players' messages get different ChatMsgType values,
                // which are cast to int for PostMessage.
                if (entry.isLocal) messageType = ChatMsgType.PlayerRemote_Ourselves;
                else messageType = ChatMsgType.PlayerRemote;

                // With chat disabled, the break skips posting entirely. Only Enabled_Censor runs
                // the profanity filter; any other setting posts the text as typed.
                if (Config.GameConfig.GameConfigSection.TextChatSettings ==
                    Config.GameConfigSection.TextChatSettingsValues.Disabled)
                {
                    break;
                }

                string message = entry.Text;
                if (Config.GameConfig.GameConfigSection.TextChatSettings ==
                    Config.GameConfigSection.TextChatSettingsValues.Enabled_Censor)
                {
                    message = ProfanityFilter.CensorText(message);
                }
                MilkUIChat.PostMessage(entry.Gamertag + ": " + message, (int) messageType);
                
                //other methods of filtering include setting it to string.empty or asterisks.
                break;
            case FWFNetworkLogic.ChatMsgTypes.Connected:
                MilkUIChat.PostMessage(string.Format(Localization.Get("Chat_PlayerJoinedLobby"), entry.Gamertag), 1, (Time.time - firstMsgTime) > 1f ? PlayerLogInSfx : null);
                break;
            case FWFNetworkLogic.ChatMsgTypes.Disconnected:
                // Unlike joins, leaves always pass PlayerLogOutSfx, even during the replayed
                // backlog.
                MilkUIChat.PostMessage(string.Format(Localization.Get("Chat_PlayerLeftLobby"), entry.Gamertag), 1, PlayerLogOutSfx);
                break;
            case FWFNetworkLogic.ChatMsgTypes.ChatLimitWarning:
                MilkUIChat.PostMessage(string.Format(Localization.Get("Chat_LimitReached"), entry.Gamertag), 1);
                break;
        }
    }

    void OnDestroy()
    {
        // Mirrors the condition used when subscribing, so only a subscription that was made gets
        // removed.
        if (persistentGameData != null && persistentGameData.IsOnline)
        {
            persistentGameData.NetworkLogic.OnChatEntryAdded -= NetworkLogic_OnChatEntryAdded;
        }
    }

    private string tintUsername(string textLine, string hexCode)
    {
        // Splits at the first colon. For example, "Ann: hi" with "ff6600" becomes
        // "<#ff6600>Ann</color>: hi", with the colon and message left outside the tag.
        int delimitPlacement = textLine.IndexOf(':');
        string displayName = textLine.Substring(0, delimitPlacement);
        textLine = "<#" + hexCode + ">" + displayName + "</color>" + textLine.Substring(delimitPlacement);
        return textLine;
    }

    public static string GetQuickChatText(int category, int index, string characterId)
    {
        return "QuickChatPlaceholder";
    }
    public string FilterText(string unfilteredText, int msgType)
    {
        // Type 0 forwards the text through SendChat. Types 4 and 5 color the name before the first
        // colon, 1 and 3 wrap the whole line in a color, 2 empties it, and any other value is
        // returned unchanged.
        switch (msgType)
        {
            case 0:
                persistentGameData.NetworkLogic.SendChat(unfilteredText);
                unfilteredText = string.Empty; //delay text until everyone else has received it when playing online.
                break;
            case 4:
                unfilteredText = tintUsername(unfilteredText, "ff6600");
                break;
            case 5:
                unfilteredText = tintUsername(unfilteredText, "0066ff");
                break;
            case 1:
                unfilteredText = "<#fffd7c>" + unfilteredText + "</color>";
                break;
            case 3:
                unfilteredText = "<#ff4545>" + unfilteredText + "</color>";
                break;
            case 2:
                unfilteredText = string.Empty;
                break;
            default:
                break;
        }

        return unfilteredText;
    }
}
