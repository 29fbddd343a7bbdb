/*
 * Handles the play menu buttons. Every button first refuses to act for a party member who is not
 * the host, showing a message instead, and Update dims the buttons in that same case. Quick play,
 * ranked, custom game and find games then need a main gamer allowed online sessions; otherwise the
 * platform restriction message is shown. Quick play, ranked and solo start a new game setup before
 * pushing their team select panel, while custom game and find games only push their panel.
 */
using UnityEngine;
using Lorrevia.Game;
using Lorrevia.GameUtils.Mode;
using Logic.Mode;

public class PlayMenu : MonoBehaviour
{
	public GameObject Grid;

	public void QuickPlayButtonClick()
	{
		if (MilkParty.HasParty && !MilkParty.Instance.Party.IsHost)
		{
			PanelManager.Instance.ShowMessageBox(Localization.Get("NotPartyHostTitle").ToUpper(), Localization.Get("NotPartyHostMessage"), true);
			return;
		}

		// Value requires a main player index; if no gamer is found, the click does nothing.
		ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
		if (gamer != null)
		{
			if (!gamer.AllowOnlineSessions)
			{
				// The no-network box is shown only if the platform message reports an error and a
				// panel manager exists.
				if (PlatformInterface.Instance.ShowOnlineRestrictionMessage(gamer.PlayerIndex) == Lorrevia.OnlineRestrictionNotifyResult.Error && PanelManager.Instance != null)
				{
					PanelManager.Instance.ShowMessageBox(Localization.Get("NoNetworkTitle").ToUpper(), Localization.Get("NoNetworkText"), true);
				}
			}
			else
			{
				// The setup is set before StartGame is called, and the team select panel is pushed
				// only after the game has been started.
				WhiteNoiseGameSetup setup = new WhiteNoiseGameSetup(GameManager.MainPlayerIndex.Value);
				GameManager.SetSetup(setup);
				GameManager.StartGame();
				PanelManager.Instance.Push("UI/Menu/QuickJoinSelectTeam", true);
			}
		}
	}

	public void RankedButtonClick()
	{
		if (MilkParty.HasParty && !MilkParty.Instance.Party.IsHost)
		{
			PanelManager.Instance.ShowMessageBox(Localization.Get("NotPartyHostTitle").ToUpper(), Localization.Get("NotPartyHostMessage"), true);
			return;
		}

		ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
		if (gamer != null)
		{
			if (!gamer.AllowOnlineSessions)
			{
				if (PlatformInterface.Instance.ShowOnlineRestrictionMessage(gamer.PlayerIndex) == Lorrevia.OnlineRestrictionNotifyResult.Error && PanelManager.Instance != null)
				{
					PanelManager.Instance.ShowMessageBox(Localization.Get("NoNetworkTitle").ToUpper(), Localization.Get("NoNetworkText"), true);
				}
			}
			else
			{
				WhiteNoiseGameSetup setup = new WhiteNoiseGameSetup(GameManager.MainPlayerIndex.Value);
				GameManager.SetSetup(setup);
				GameManager.StartGame();
				PanelManager.Instance.Push("UI/Menu/RankedSelectTeam", true);
			}
		}
	}

	public void CustomGameButtonClick()
	{
		if (MilkParty.HasParty && !MilkParty.Instance.Party.IsHost)
		{
			PanelManager.Instance.ShowMessageBox(Localization.Get("NotPartyHostTitle").ToUpper(), Localization.Get("NotPartyHostMessage"), true);
			return;
		}

		ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
		if (gamer == null)
		{
			Debug.Log("No main player!");
			return;
		}

		if (gamer.AllowOnlineSessions)
		{
			PanelManager.Instance.Push("UI/Menu/CustomGame", true);
			return;
		}

		// Custom game takes the allowed case first and returns early; for restricted gamers it
		// logs when the platform message was shown without error.
		if (PlatformInterface.Instance.ShowOnlineRestrictionMessage(gamer.PlayerIndex) == Lorrevia.OnlineRestrictionNotifyResult.Error)
		{
			if (PanelManager.Instance != null)
			{
				PanelManager.Instance.ShowMessageBox(Localization.Get("NoNetworkTitle").ToUpper(), Localization.Get("NoNetworkText"), true);
			}
		}
		else
		{
			Debug.Log("Showing Online Session Restriction message");
		}
	}

	public void FindGamesButtonClick()
	{
		if (MilkParty.HasParty && !MilkParty.Instance.Party.IsHost)
		{
			PanelManager.Instance.ShowMessageBox(Localization.Get("NotPartyHostTitle").ToUpper(), Localization.Get("NotPartyHostMessage"), true);
			return;
		}

		ISignedInGamer gamer = PlatformInterface.Instance.GetGamer(GameManager.MainPlayerIndex.Value);
		if (gamer != null)
		{
			if (!gamer.AllowOnlineSessions)
			{
				if (PlatformInterface.Instance.ShowOnlineRestrictionMessage(gamer.PlayerIndex) == Lorrevia.OnlineRestrictionNotifyResult.Error && PanelManager.Instance != null)
				{
					PanelManager.Instance.ShowMessageBox(Localization.Get("NoNetworkTitle").ToUpper(), Localization.Get("NoNetworkText"), true);
				}
			}
			else
			{
				PanelManager.Instance.Push("UI/Menu/FindGames", true);
			}
		}
	}

	public void StartSoloGameButtonClick()
	{
		if (MilkParty.HasParty && !MilkParty.Instance.Party.IsHost)
		{
			PanelManager.Instance.ShowMessageBox(Localization.Get("NotPartyHostTitle").ToUpper(), Localization.Get("NotPartyHostMessage"), true);
			return;
		}

		// Solo play skips the gamer and online checks, but it still needs a main player index.
		WhiteNoiseGameSetup setup = new WhiteNoiseGameSetup(GameManager.MainPlayerIndex.Value);
		GameManager.SetSetup(setup);
		GameManager.StartGame();
		PanelManager.Instance.Push("UI/Menu/SinglePlayerSelectTeam", true);
	}

	public void Back()
	{
		PanelManager.Instance.Switch("UI/Menu/MainMenu", true, true);
	}

	void Update()
	{
		// Matches the check at the top of each click handler: 0.25 alpha marks the buttons a
		// non-host party member cannot use.
		bool enabled = !(MilkParty.HasParty && !MilkParty.Instance.Party.IsHost);

		for (int i = 0; i < this.Grid.transform.childCount; i++)
		{
			// Each direct child of Grid is expected to carry a UIWidget.
			UIWidget button = this.Grid.transform.GetChild(i).GetComponent<UIWidget>();
			button.alpha = enabled ? 1f : 0.25f;
		}
	}
}
