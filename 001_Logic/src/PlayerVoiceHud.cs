/*
 * Shows a label for the network player in slot Index, with their gamertag, role token, dead
 * styling, a talking marker and ping. The label fades in when that player talks or the local
 * player presses ShowPlayers. Each frame Update first calls UpdatePlayer to find the player, their
 * character and the local input again. It then builds the label text in a reused StringBuilder.
 * Visibility depends only on the two timestamps lastTalkTime and lastShowPlayersTime, fading
 * linearly over FadeTime.
 */
using System;
using System.Text;
using Logic.Mode;
using Lorrevia.Utils;
using UnityEngine;

// A name label used to identify what monster/survivor/player is what in-game
// It also identifies who is talking while using voice chat

[RequireComponent(typeof (UILabel))]
public class PlayerVoiceHud : MonoBehaviour
{
    /// <summary>
    /// Slot passed to GetPlayerFromIndex every frame, so the label follows whichever player holds
    /// this slot.
    /// </summary>
    public int Index;
    
    private UILabel label;

    private StringBuilder sb;
    /// <summary>
    /// When false, no character is looked up, so role, dead styling and the ShowPlayers trigger are
    /// skipped and only talking makes the label visible.
    /// </summary>
    public bool IsIngame = true;

    private const float VisibleTime = 3;
    private const float FadeTime = 1;


    private MilkNetworkPlayerBehaviour pb;
    private EntityController character;
    private LocalEntityMovement localMovement;

    /// <summary>
    /// Opened before the talk and role tokens and closed by the "[-]" after the name, so all of
    /// that text takes this colour.
    /// </summary>
    private static readonly string DeadColorTag = "[990000]";

    private bool isSurvivor, isWoman;
    private float lastTalkTime, lastShowPlayersTime;

    private void Start()
    {
        label = GetComponent<UILabel>();
        sb = new StringBuilder();

        // In-game labels outside an online stage deactivate their object, so Update never runs for
        // them.
        if (IsIngame && !(BaseStageScript.HasInstance && StageScript.Instance.IsOnline))
        {
            gameObject.SetActive(false);
        }
        else
        {
            UpdatePlayer();
        }

        // Starts hidden; Update raises alpha only after a talk or a ShowPlayers press.
        label.alpha = 0;
    }

    /// <summary>
    /// Called from Update each frame, so pb, character and localMovement track the current
    /// occupant; with no network manager pb is null and Update hides the label.
    /// </summary>
    private void UpdatePlayer() {
        if (MilkNetworkManager.singleton == null) {
            pb = null;
            return;
        }

        pb = MilkNetworkManager.singleton.GetPlayerFromIndex(Index);

        if (IsIngame) {
            if (BaseStageScript.HasInstance && StageScript.Instance.IsOnline) {
                if (pb != null) {
                    character = StageScript.Instance.GetCharacterFromSlot(pb.slot);
                    localMovement = StageScript.Instance.LocalCharacterMovement;

                    if (character != null) {
                        isSurvivor = character.Data.Team == Teams.Survivors;
                        isWoman = isSurvivor && ((SurvivorDefinition)character.Data.Definition).IsWoman;
                    }
                }
            }
            else {
                pb = null;
                character = null;
                localMovement = null;
            }
        }
        else {
            character = null;
            localMovement = null;
        }
    }

    private void Update() {
        UpdatePlayer();

        if (pb == null || pb.Gamer == null) {
            label.alpha = 0;
            return;
        }

        var timeNow = Time.realtimeSinceStartup;

        if (IsIngame && localMovement != null && localMovement.InputGroup.GetButtonValue((int)CharacterInput.InputActions.ShowPlayers))
            lastShowPlayersTime = Time.realtimeSinceStartup;

        if (pb.IsTalking) lastTalkTime = timeNow;

        this.sb.Length = 0;
        // The newer of the two timestamps sets the fade: 0.4 s after the last talk, fade is 0.4
        // and alpha 0.6; after 1 s or more alpha is 0 and the text is not rebuilt.
        var fade = Mathf.Clamp01((Time.realtimeSinceStartup - Math.Max(lastShowPlayersTime, lastTalkTime)) / FadeTime);
        label.alpha = 1 - fade;
        
        if (label.alpha <= 0) return;

        // Same window as the fade, so each part shows only while its own trigger is recent:
        // talking 0.5 s ago but ShowPlayers 2 s ago shows the talk token and no ping.
        var showPing = timeNow - lastShowPlayersTime < FadeTime;
        var showTalk = timeNow - lastTalkTime < FadeTime;

        bool alive = true;
        // Only survivors can be shown as dead; monster characters always count as alive here.
        if (IsIngame && isSurvivor && BaseStageScript.HasInstance && character != null) {
            alive = ((SurvivorData)character.Data).IsAlive;
        }

        if (!alive) {
            sb.Append(DeadColorTag);
        }

        if (showTalk) { sb.Append("{Talk}"); }

        if (IsIngame && character != null) {
            sb.Append(isSurvivor ? (isWoman ? " {SurvivorWoman} " : " {Survivor} ") : " {Monster} ");
        }

        // The strike tags wrap only the gamertag, and "[/s][-]" closes strike first and then the
        // dead colour, so the ping part keeps its own colour.
        if (!alive) {
            sb.Append("[s]");
        }
        sb.Append(pb.Gamer.Gamertag);

        if (!alive) {
            sb.Append("[/s][-]");
        }

        if (showPing) {
            if (pb.IsHost == false) {
                // ServerRTT is scaled by 1000, rounded and halved with integer division: 0.123
                // gives 123, then 61, which is under 75 and falls in the good band.
                var ping = Mathf.RoundToInt(pb.ServerRTT * 1000) / 2;

                if (ping < 75) {
                    sb.Append(" {PingGood}");
                    sb.Append(" [00ff00]");
                } else if (ping < 175) {
                    sb.Append(" {PingMedium}");
                    sb.Append(" [ffa800]");
                } else {
                    sb.Append(" {PingBad}");
                    sb.Append(" [ff0000]");
                }

                sb.Append(ping);
                sb.Append("[-]");
            }
            else {
                // The host gets the Host token in place of a ping number.
                sb.Append(" {Host}");
            }
        }

        label.text = sb.ToString();
    }
}
