/*
 * Drives the panel for one party member. SetPlayer fills the title and hides the kick button
 * unless the local player hosts the party and the member is not a signed-in local gamer. Kick asks
 * for confirmation; once it is confirmed, the member is kicked and the panel is popped.
 */
using UnityEngine;
using Lorrevia.Game;
using Lorrevia.Utils;
using Lorrevia.GameUtils.Mode;

public class PartyPlayerDetails : MonoBehaviour
{
	public UILabel SectionTitle;
	public string KickSuffix = "Kick";

	private IGamer player;

	private UIToggle mute;
	private UIButton kick;
	
	public void SetPlayer(IGamer player)
	{
		this.player = player;

		if (this.player != null)
		{
			if (this.SectionTitle != null)
			{
				this.SectionTitle.text = this.player.Gamertag.ToUpper();
			}

			if (this.kick != null && (!MilkParty.Instance.Party.IsHost || this.player is ISignedInGamer))
			{
				this.kick.gameObject.SetActive(false);
			}
		}

		var grid = this.GetComponentInChildren<UIGrid>();
		if (grid != null)
		{
			grid.Reposition();
		}
	}

	void Awake()
	{
		this.kick = this.gameObject.GetComponentInChildrenWithSuffix<UIButton>(this.KickSuffix, false);
	}

	public void ShowProfile()
	{
		// Needs a main player index; Value throws when it is null.
		PlatformInterface.Instance.ShowGamerCard(GameManager.MainPlayerIndex.Value, this.player);
	}

	public void Kick()
	{
		// The gamertag is wrapped in colour tags so it shows highlighted inside the localized
		// confirm text.
		PanelManager.Instance.ShowDialog(Localization.Get("KickPlayer").ToUpper(), string.Format(Localization.Get("KickPlayerConfirm"), "[FFDD22]" + this.player.Gamertag + "[-]"), OnKickConfirm);
	}

	public void Back()
	{
		PanelManager.Instance.Pop(true);
	}

	private void OnKickConfirm(bool confirm)
	{
		if (confirm)
		{
			MilkParty.Instance.KickPlayer(this.player);

			PanelManager.Instance.EndFade(PanelManager.EndFadeOptions.Both);
			PanelManager.Instance.Pop(true);
		}
	}
}
