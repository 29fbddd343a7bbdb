/// <summary>
/// Message type IDs for game start, load completion, chat and countdown; WN_Highest is one past the
/// last.
/// </summary>
class WNMsgType : MilkMsgType {
    public const short WN_StartGame = 55;
    public const short WN_GameLoaded = 56;
    public const short WN_ChatMsg = 57;
    public const short WN_StartCountdown = 58;

    public const short WN_QuickChatMsg = 59;
    public const short WN_ContextualChatMsg = 60;

    public const short WN_Highest = 61;
}
