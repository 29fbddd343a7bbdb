using UnityEngine.Networking;

/// <summary>
/// Message ids of the game, above the engine's own.
/// </summary>
public class MilkMsgType : MsgType
{
}
