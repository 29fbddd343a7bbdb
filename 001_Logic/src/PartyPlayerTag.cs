/*
 * Shows one party member slot, chosen by Index. UpdatePlayer, called by PartyMembers each frame,
 * hides the slot, fills it from the party member at Index, and shows it again only if that member
 * exists. It reports whether the slot's active state changed. Clicking a visible slot opens the
 * details panel for that member.
 */
using UnityEngine;
using System.Linq;
using Lorrevia.Game;

[RequireComponent(typeof(UIWidget))]
class PartyPlayerTag : MonoBehaviour
{
	public int Index;
	public UITexture Gamerpic;
	public UILabel Gamertag;
	public UILabel Level;
	public UISprite Border;
	public Color ClientBorderColor;
	public Color HostBorderColor;

	private UIWidget widget;

	private PartyMembers members;

	private MilkUIButtonController mbc;

	private float lastAlpha = 1;

	void Awake()
	{
		this.members = this.GetComponentInParent<PartyMembers>();
		
		this.mbc = this.GetComponentInParent<MilkUIButtonController>();

		this.widget = this.GetComponent<UIWidget>();
		// Starts hidden until UpdatePlayer finds a member for this slot.
		this.widget.alpha = 0f;
	}

	void OnClick()
	{
		if (this.widget.alpha < 0.5f)
		{
			return;
		}

		if (!MilkParty.HasParty)
		{
			return;
		}

		GameObject panel = PanelManager.Instance.Push("UI/Menu/PartyPlayerDetails");
		PartyPlayerDetails details = panel.GetComponent<PartyPlayerDetails>();
		IGamer player = MilkParty.Instance.Party.GetMember(this.Index);
		if (details != null && player != null)
		{
			details.SetPlayer(player);
		}
	}

	private int lastLevel = -1;

	private void updateParty()
	{
		IGamer player = MilkParty.Instance.Party.GetMember(this.Index);
		if (player == null)
		{
			return;
		}
		
		this.widget.alpha = 1f;

		if (this.Gamerpic != null)
		{
			this.Gamerpic.mainTexture = player.GetTexture(GamerTextureSize.Small);
		}

		if (this.Gamertag != null)
		{	
			this.Gamertag.text = player.Gamertag;
		}

		// Host and clients are told apart by comparing each gamertag with the party's host
		// gamertag.
		this.Border.color = MilkParty.Instance.Party.HostGamertag == player.Gamertag ? this.HostBorderColor : this.ClientBorderColor;
    }

    public bool UpdatePlayer()
	{
		// Slots can start inactive, and Unity runs Awake only once an object is active, so the
		// fields are set up here on the first call.
		if (this.widget == null)
		{
			this.Awake();
		}

		this.widget.alpha = 0f;

		if (MilkParty.HasParty)
		{
			this.updateParty();
		}		

		bool ret = this.gameObject.activeSelf;

		this.gameObject.SetActive(this.widget.alpha > 0);

		return this.gameObject.activeSelf != ret;
	}

	void Update()
	{
		// If this slot is selected and its alpha dropped since last frame, an up-arrow key is sent
		// so the selection moves off the slot.
		if (this.mbc != null && this.mbc.selectedObject == this.gameObject && this.widget.alpha < this.lastAlpha)
		{
			this.SendMessage("OnKey", KeyCode.UpArrow, SendMessageOptions.DontRequireReceiver);
		}
		this.lastAlpha = this.widget.alpha;
	}
}
