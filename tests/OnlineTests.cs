using System.Linq;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using UnityEngine;
using Xunit;

/// <summary>
/// Online play from the menus: quick match, ranked, custom and found games, parties and invites,
/// and a lost lobby, each entered through the handler a click reaches.
/// </summary>
public class OnlineTests : System.IDisposable
{
    public void Dispose()
    {
        OnlineScene.StopMenus();
    }

    [Theory]
    [InlineData(GameModes.Coop, "0", "UI/Menu/MatchLobby")]
    [InlineData(GameModes.Standard, "1", "UI/Menu/LobbySelectTeam")]
    public void ACustomGameAdvertisesAMonsterSlotOnlyWhenNotCoop(GameModes mode, string freeMonster, string lobbyPanel)
    {
        OnlineScene.StartPlayMenu().CustomGameButtonClick();
        GameObject panel = OnlineScene.MenuPanelOnTop();
        panel.GetComponentsInChildren<MilkUISelector>(true)[0].CurrentOptionIndex = (int)mode;

        panel.GetComponent<CustomGame>().StartGameButtonClick();
        OnlineScene.StepMenusUntil(() => PanelManager.Instance.CurrentPanel.name == lobbyPanel);

        MilkNetworkManager manager = MilkNetworkManager.singleton;
        Assert.True(manager.IsHost);
        Assert.Equal(((int)mode).ToString(), OnlineScene.LobbyData(manager.Session, 6));
        Assert.Equal(freeMonster, OnlineScene.LobbyData(manager.Session, 2));
    }
}
