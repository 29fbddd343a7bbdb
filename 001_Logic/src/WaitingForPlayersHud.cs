/*
 * Shows a waiting message while the stage is in its Intro state. A coroutine started in Start
 * makes the widget visible. During online play, each frame it rebuilds the label from a heading
 * plus the gamertag of every non-bot player whose network player is not yet in the client-ready
 * set. When the stage leaves Intro, the coroutine hides the widget.
 */
using Logic.Mode;
using Lorrevia.GameUtils.Mode;
using System.Collections;
using System.Text;
using UnityEngine;

[RequireComponent(typeof(UIWidget))]
public class WaitingForPlayersHud : MonoBehaviour
{
    public ParticleSystem InvisibleFx;

    private UILabel label;
    private UIWidget widget;

    private void Start()
    {
        widget = GetComponent<UIWidget>();
        label = GetComponentInChildren<UILabel>();
        widget.alpha = 0;

        StartCoroutine(WaitingForPlayers());
    }

    private IEnumerator WaitingForPlayers()
    {
        GameManager.TryGetPersistentData(out WhiteNoisePersistentGameData persistentData);
        // Offline, or without network logic, the label keeps only this heading.
        label.text = Localization.Get("WaitingForPlayers");

        StringBuilder sb = new StringBuilder();
        widget.alpha = 1f;

        while (StageScript.Instance.State == StageScript.StageState.Intro)
        {
            if (StageScript.Instance.IsOnline && persistentData != null && persistentData.NetworkLogic != null)
            {
                // Reuses one builder across frames, clearing it before each rebuild.
                sb.Length = 0;
                sb.AppendLine(Localization.Get("WaitingForPlayers"));
                sb.AppendLine();

                foreach (var entity in StageScript.Instance.Entities)
                {
                    if (entity.IsBot)
                        continue;

                    // Entities with no network player for their slot are left out of the list.
                    var player = MilkNetworkManager.singleton.GetPlayerFromSlot(entity.Selection.Slot);
                    if (player != null && !persistentData.NetworkLogic.ClientReadyPlayers.Contains(player))
                        sb.AppendLine(player.Gamer.Gamertag);
                }

                label.text = sb.ToString();
            }

            // Yields for one frame, so the list is rebuilt every frame until the stage leaves
            // Intro.
            yield return null;
        }

        widget.alpha = 0f;
    }
}
