/*
 * Handles the extras menu buttons. Each button pushes a panel onto the PanelManager by its
 * resource path, and Back pops the top panel.
 */
using Logic;
using Logic.Mode;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Scripts.Behaviours;
using Lorrevia.Utils;
using UnityEngine;

public class ExtrasMenu : MonoBehaviour
{
    private GameObject leaderboards;
    /// <summary>
    /// Suffix matched against child object names in Awake to find the leaderboards object.
    /// </summary>
    public string LeaderboardsSuffix = "Leaderboards";

    private void Awake()
    {
        leaderboards = SceneUtils.GetChildWithSuffix(gameObject, LeaderboardsSuffix);
    }

    private void Start()
    {

    }

    public void Credits()
    {
        PanelManager.Instance.Push("UI/Menu/Credits", true);
    }
        
    public void GalleryButtonClick()
    {
        PanelManager.Instance.Push("UI/Menu/Gallery", true);
    }
    public void PublicLeadeboardsButtonClick()
    {
        PanelManager.Instance.Push("UI/Menu/GamesLeaderboard", true);
    }

    public void Back()
    {
        PanelManager.Instance.Pop(true);
    }
}
