/*
 * Shows the rank change after a ranked round. It reads the local player's team from the current
 * game's last-round score, shows that team's icon, and counts the label from the previous rank up
 * to the current one. One second later it switches to the play menu, which Skip does at once.
 */
using UnityEngine;
using System.Collections;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;
using Logic.Mode;

class RankedResult : MonoBehaviour
{
    private UILabel label;
    private UISprite sprite;

    void Awake()
    {
        // Found in Awake so both references are ready before Start launches UpdateRank.
        label = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UILabel>(gameObject, "Text", false);
        sprite = Lorrevia.Utils.SceneUtils.GetComponentInChildrenWithSuffix<UISprite>(gameObject, "Team", false);
    }

    void Start()
    {
        StartCoroutine(UpdateRank());
    }

    private IEnumerator UpdateRank()
    {
        WhiteNoiseGameData gameData = null;
        GameManager.TryGetCurrentGame<WhiteNoiseGameData>(out gameData);

        Scoring.EntityScore score = null;
        if (gameData != null)
            score = gameData.LastRoundScore.GetLocalFullScore();

        Teams ownTeam = gameData.LastRoundScore.GetLocalFullScore().Team;

        // Survivors gets the survivor icon, and any other team gets the monster icon.
        sprite.spriteName = ownTeam == Teams.Survivors ? "TeamSurvivor" : "TeamMonster";

        int endRank = PlayerProgressManager.Instance.GetRank(ownTeam);
        int startRank = PlayerProgressManager.Instance.GetPreviousRank(ownTeam);

        // Animates from the previous rank to the new rank, rounding each interpolated value to a
        // whole number before showing it.
        yield return Coroutines.LerpValue(startRank, endRank, delegate(float f) { label.text = GameMath.IntToString(Mathf.RoundToInt(f)); }, Coroutines.LerpType.Linear, 2f, false);

        yield return new WaitForSeconds(1.0f);

        Continue();
    }

    public void Skip()
    {
        // Leaves for the play menu straight away instead of waiting for the animation.
        Continue();
    }

    private void Continue()
    {
        PanelManager.Instance.Switch("UI/Menu/PlayMenu", true, true);
    }
}
