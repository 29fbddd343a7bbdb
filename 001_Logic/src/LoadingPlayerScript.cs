/*
 * Waits until game config and player progress are both initialized, then ends the panel fade once
 * and routes the player. A pending game invite or party invite is joined only when it belongs to
 * the main player and that gamer is not barred from online play. Otherwise the invite is cleared,
 * and the player goes to the main menu.
 */
using Config;

using Lorrevia;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;

using UnityEngine;

public class LoadingPlayerScript : MonoBehaviour
{

    /// <summary>
    /// Update keeps running after the switch; this flag makes the fade end and Continue happen only
    /// once.
    /// </summary>
    private bool switched;

    private void OnDestroy()
    {
    }

    // Update is called once per frame
    private void Update()
    {
        if (!switched && GameConfig.Initialized && PlayerProgressManager.Initialized)
        {
            this.switched = true;
            PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
            this.Continue();
        }
    }

    private void Continue()
    {
        if (GameInit.Instance.InviteAccepted != null)
        {
            // An invite accepted under a player index other than the main player's is cleared
            // rather than joined.
            if (GameManager.MainPlayerIndex == GameInit.Instance.InviteAccepted.Gamer.PlayerIndex)
            {
                var signedInGamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
                // A null gamer is not blocked. Only a gamer who is found and does not allow online
                // sessions sees the restriction message and loses the invite.
                if (signedInGamer != null && !signedInGamer.AllowOnlineSessions)
                {
                    PlatformInterface.Instance.ShowOnlineRestrictionMessage(GameManager.MainPlayerIndex.Value);
                    GameInit.Instance
                            .ClearInviteAccepted(); //The user is not allowed to play online
                }
                else
                {
                    GameInit.Instance.JoinInvited(); //Connect directly to the room
                    // Only the game-invite join returns here. The party-invite path below still
                    // switches to the main menu after JoinPartyInvited.
                    return;
                }
            }
            else
            {
                GameInit.Instance.ClearInviteAccepted();
            }
            PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
        }
        else if (GameInit.Instance.InvitePartyAccepted != null)
        {
            if (GameManager.MainPlayerIndex == GameInit.Instance.InvitePartyAccepted.Gamer.PlayerIndex)
            {
                var signedInGamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
                if (signedInGamer != null && !signedInGamer.AllowOnlineSessions)
                {
                    PlatformInterface.Instance.ShowOnlineRestrictionMessage(GameManager.MainPlayerIndex.Value);
                    GameInit.Instance
                            .ClearInvitePartyAccepted(); //The user is not allowed to play online
                }
                else
                {
                    GameInit.Instance.JoinPartyInvited(); //Connect directly to the room
                }
            }
            else
            {
                GameInit.Instance.ClearInvitePartyAccepted();
            }
            PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
        }
        else
        {
            PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
        }
    }
}
