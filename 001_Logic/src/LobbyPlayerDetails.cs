using UnityEngine;
using System;
using Lorrevia.Utils;

/// <summary>
/// Details panel shown when tapping a lobby player slot. Also handles kicking, banning and muting the player.
/// </summary>
public class LobbyPlayerDetails : MonoBehaviour
{
	public UILabel SectionTitle;
	
	private MilkNetworkPlayerBehaviour player;
	
	private MilkUISelector mute;
	
	private UIButton kick;
	
	private UIButton ban;
	
	public string MuteSuffix = "Mute";
	
	public string KickSuffix = "Kick";
	
	public string BanSuffix = "Ban";

	private void Awake() {
		mute = SceneUtils.GetComponentInChildrenWithSuffix<MilkUISelector>(gameObject, MuteSuffix, false);
		kick = SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(gameObject, KickSuffix, false);
		ban = SceneUtils.GetComponentInChildrenWithSuffix<UIButton>(gameObject, BanSuffix, false);
		// Runs before any SetPlayer, so the option list exists when SetPlayer sets the current
		// index; this requires a Mute child, as FillMute dereferences it unchecked.
		FillMute();
	}
	
	/// <summary>
	/// Used when transitioning. Gives details of player to be displayed on transition. Hides buttons not relevant to the game mode context (like muting yourself, or banning the host)
	/// </summary>
	/// <param name='player'>
	/// The player to display.
	/// </param>
	public void SetPlayer(MilkNetworkPlayerBehaviour player) {
		this.player = player;
		if (this.player != null) {
			if (SectionTitle != null) {
				SectionTitle.text = this.player.Gamer.Gamertag.ToUpper();
			}
			
			if (mute != null) {
				// The mute enum value is used directly as the option index, which relies on
				// FillMute adding options in enum order.
				mute.CurrentOptionIndex = (int)player.Muted;
				if (player.isLocalPlayer) {
					mute.gameObject.SetActive(false);
				}
			}
			
			// Falls back to Standard when there is no server behaviour, so kick and ban stay
			// possible for a host in that case.
			GameModes gm = GameModes.Standard;
			if (MilkNetworkManager.singleton.ServerBehaviour!=null) {
				gm = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().GameMode;
			}
			
			if (kick != null) {
				// Kick is hidden for non-hosts, for the local player and in Ranked; buttons are
				// only ever deactivated here, never reactivated.
				if (!MilkNetworkManager.singleton.IsHost || player.isLocalPlayer || gm == GameModes.Ranked) {
					kick.gameObject.SetActive(false);
				}
			}
			
			if (ban != null && !MilkNetworkManager.singleton.IsHost || (player.isLocalPlayer || gm == GameModes.Ranked)) {
				ban.gameObject.SetActive(false);
			}
		}
		
		//HACK: Update the reposition of the grid manager after modifying existing items.
		UIGrid grid = GetComponentInChildren<UIGrid>();
		if (grid != null) {
			grid.Reposition();
		}
	}
	
	private void FillMute() {
		mute.Options.Clear();
		// Adds one option per mute level 0 to 3, in enum order, looked up as "Mute_" plus the
		// level name.
		for (int i=0;i<=3;i+=1) {
			mute.Options.Add(Localization.Get("Mute_"+((MilkNetworkPlayerBehaviour.MuteLevels)i).ToString()));
		}
	}
	
	/// <summary>
	/// Displays the platform overlay with the player's profile.
	/// </summary>
	public void ShowProfile() {
		Lorrevia.Game.PlatformInterface.Instance.ShowGamerCard(Lorrevia.GameUtils.Mode.GameManager.MainPlayerIndex.Value, player.Gamer);
	}
	
	/// <summary>
	/// Initiates a dialog asking a player whether or not to kick a player
	/// </summary>
	public void Kick() {
		// The gamertag is wrapped in NGUI colour markup so it shows highlighted inside the
		// localized sentence.
		PanelManager.Instance.ShowDialog(Localization.Get("KickPlayer").ToUpper(), string.Format(Localization.Get("KickPlayerConfirm"), "[FFDD22]"+player.Gamer.Gamertag+"[-]"), OnKickConfirm, true);
	}
	
	/// <summary>
	/// Dialog to request banning a player from the game. Host only and never visible in Ranked mode.
	/// </summary>
	public void Ban() {
		PanelManager.Instance.ShowDialog(Localization.Get("BanPlayer").ToUpper(), string.Format(Localization.Get("BanPlayerConfirm"), "[FFDD22]"+player.Gamer.Gamertag+"[-]"), OnBanConfirm, true);
	}
	
	/// <summary>
	/// Applies the selected mute level to the player and closes the panel.
	/// </summary>
	public void Back() {
		if (player != null) {
			// The mute choice is applied only when leaving the panel, not when the selector
			// changes.
			player.SetMute((MilkNetworkPlayerBehaviour.MuteLevels)mute.CurrentOptionIndex);
		}
		PanelManager.Instance.Pop(true);
	}
	
	private void OnKickConfirm(bool confirm) {
		if (confirm) {
			//Kick the player
			MilkNetworkManager.singleton.KickPlayer(player.slot);
			PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
			PanelManager.Instance.Pop(true);
		}
	}
	
	private void OnBanConfirm(bool confirm) {
		if (confirm) {
			//Kick the player and ban
			MilkNetworkManager.singleton.KickPlayer(player.slot);
			if (GameStats.Initialized && player.HasGamer) {
				GameStats.Instance.BanPlayer(player.Gamer);
			}
			PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
			PanelManager.Instance.Pop(true);
		}
	}
}
