/*
 * Shows the party section of a menu. Update switches between the PartyOff and PartyOn children
 * each frame and asks every PartyPlayerTag to refresh itself. When the party appears or ends, or
 * any tag shows or hides, it repositions the grid and rebinds button keys one frame later. The
 * button handlers create, invite to or leave the party, the last through a confirm dialog.
 */
using UnityEngine;
using Lorrevia.Game;
using Lorrevia.Utils;
using UnityEngine.Networking.Match;

class PartyMembers : MonoBehaviour
{
	public string PartyOffTag = "PartyOff";
	public string PartyOnTag = "PartyOn";
	private GameObject partyOff;
	private GameObject partyOn;
	private UIGrid grid;

	private PartyPlayerTag[] details;

	private bool hadParty = false;

	private bool refresh = true;

	void Awake()
	{
		this.partyOff = this.gameObject.GetChildWithSuffix(this.PartyOffTag, true);
		this.partyOn = this.gameObject.GetChildWithSuffix(this.PartyOnTag, true);

		this.grid = this.partyOn.GetComponentInChildren<UIGrid>(true);
		this.details = this.partyOn.GetComponentsInChildren<PartyPlayerTag>(true);

		// On platforms without party support, the whole section is removed.
		if (!MilkParty.Supported)
		{
			Destroy(this.gameObject);
		}
	}

	public void CreateParty()
	{
		if (!MilkParty.HasParty)
		{
			this.StartCoroutine(MilkParty.Instance.CreateParty());
		}
	}

	public void InviteParty()
	{
		if (MilkParty.HasParty)
		{
			MilkParty.Instance.ShowInvite();
		}
	}

	public void LeaveParty()
	{
		if (MilkParty.HasParty)
		{
			PanelManager.Instance.ShowDialog(Localization.Get("LeavePartyTitle").ToUpper(),Localization.Get("LeavePartyConfirm"), OnLeaveParty);
		}
	}

	private void OnLeaveParty(bool result)
	{
		if (result)
		{
			// Checked again because the party can end while the dialog is open.
			if (MilkParty.HasParty)
			{
				MilkParty.Instance.Leave();
			}
		}
	}

	void Update()
	{
		bool hasParty = MilkParty.HasParty;

		this.partyOff.SetActive(!hasParty);
		this.partyOn.SetActive(hasParty);

		if (this.hadParty != hasParty)
		{
			this.refresh = true;
		}
		this.hadParty = hasParty;

		if (hasParty)
		{
			foreach (PartyPlayerTag detail in this.details)
			{
				if (detail.UpdatePlayer())
				{
					this.refresh = true;
				}
			}
		}

		if (this.refresh)
		{
			// The reposition and key rebind are deferred one frame, after every tag change of this
			// frame has been made.
			this.StartCoroutine(Coroutines.DelayOneFrame(() =>
			{
				this.grid.Reposition();

				this.GetComponentInParent<MilkUIAutoButtonKeys>().RebindKeys(false);
			}, false));
			this.refresh = false;
		}
	}
}
