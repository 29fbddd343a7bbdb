/*
 * Fills its label with a localized loading tip for the local player's team. The team is null when
 * there is no current game, no stage parameters or no local player.
 */
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Scripts.Behaviours;
using UnityEngine;

[RequireComponent(typeof(UILabel))]
class LoadingTip : MonoBehaviour
{
    void Start()
    {
        var myLabel = GetComponent<UILabel>();

        Teams? gameTeam = null;
        // If several players are local, the team of the last one in the list is used.
        if (GameManager.TryGetCurrentGame(out WhiteNoiseGameData currentGameData))
            if (currentGameData.StageParameters != null)
                foreach (var player in currentGameData.StageParameters.Players)
                    if (player.Type == PlayerSelection.PlayerType.Local)
                        gameTeam = player.Team;

        myLabel.text = ControllerBindsText.GetLocalized(GameTips.GetTip(gameTeam));
    }
}
