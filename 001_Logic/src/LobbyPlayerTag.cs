/*
 * Shows one lobby player slot, with gamer picture, name, level or rank, icon tokens and ping, for
 * the player at Index in the network manager. Update hides the widget each frame, and updateOnline
 * shows it again only when a player with a gamer fills the slot, so an empty slot stays
 * transparent. Clicking a visible tag pushes the details panel for that player.
 */
using UnityEngine;
using System.Text;
using Lorrevia.Game;
using Lorrevia.GameUtils;
using Lorrevia.Utils;

[RequireComponent(typeof(UIWidget))]
internal class LobbyPlayerTag : MonoBehaviour
{
	/// <summary>
	/// Slot index passed to GetPlayerFromIndex.
	/// </summary>
	public int Index;
	
	public UITexture Gamerpic;
	public UILabel Gamertag;
	public UILabel Level;
	public UISprite ReadyIcon;
	public UILabel IconLabel;
	public UILabel PingLabel;
	/// <summary>
	/// When set, icons and the dead state come from the stage's character for the player's slot
	/// instead of from lobby selections.
	/// </summary>
	public bool InStage;
	
	private static readonly Color DeadColor = new Color(0.6f, 0, 0);

	private UIWidget widget;

	private MilkNetworkPlayerBehaviour pb;

	private MilkUIButtonController mbc;

	private StringBuilder iconBuilder;

	private float lastAlpha = 1.0f;

	/// <summary>
	/// The start value of -1 makes the first level seen get written.
	/// </summary>
	private int lastLevel = -1;

	/// <summary>
	/// Width given to PingLabel while ping is shown; a hidden ping sets the width to 0.
	/// </summary>
	private const int PingLabelWidth = 16;

	private void Awake() {
		mbc = GetComponentInParent<MilkUIButtonController>();
		widget = GetComponent<UIWidget>();
		widget.alpha = 0;

		iconBuilder = new StringBuilder();
	}

	private void OnClick() {
		// An alpha below 0.5 means no player filled the slot this frame, so clicks on empty slots
		// are ignored.
		if (widget.alpha < 0.5f) return;

		GameObject go = PanelManager.Instance.Push("UI/Menu/LobbyPlayerDetails", true);
		LobbyPlayerDetails lpd = go.GetComponent<LobbyPlayerDetails>();
		if (lpd!=null && pb!=null) {
			lpd.SetPlayer(pb);
		}
	}

	private void updateOnline() {
		pb = MilkNetworkManager.singleton.GetPlayerFromIndex(Index);
		// Returns with alpha still 0, leaving the tag hidden.
		if (pb == null || pb.Gamer == null) return;
		WhiteNoiseNetworkPlayerBehaviour npb = pb.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
		widget.alpha = 1;

		int lvl = npb.Level;

		// In ranked mode, the rank for the selected team replaces the level; when no team is
		// chosen, GetValueOrDefault gives the enum default, but the text is cleared below in that
		// case.
		bool ranked = false;
		if (MilkNetworkManager.singleton.ServerBehaviour != null && MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>().GameMode == GameModes.Ranked) {
			lvl = npb.GetRank(npb.SelectedTeam.GetValueOrDefault());
			ranked = true;
		}

		//Don't show the level in ranked as they have not confirmed their team selection
		if (ranked && !npb.SelectedTeam.HasValue) {
			Level.text = string.Empty;
			lastLevel = -1;
			return;
		} else {
			if (npb!=null && lvl != lastLevel) {
				if (Level!=null) {
					if (!ranked) {
						if (npb.Level > 0) {
							Level.text = Localization.Get("PlayerLevel")+" "+Mathf.Abs(lvl);
						} else {
							Level.text = string.Empty;
						}
					} else {
						Level.text = (npb.SelectedTeam == Teams.Survivors ? "{Survivor} " : "{Monster} ")+GameMath.IntToString(lvl, "#,0");
					}
				}
				lastLevel = lvl;
			}
		}

		if (ReadyIcon!=null) {
			ReadyIcon.enabled = pb.readyToBegin;
		}
		
		// Icon tokens in braces are appended to iconBuilder, which Update clears each frame; mute
		// takes precedence over talking.
		if (pb.Muted != MilkNetworkPlayerBehaviour.MuteLevels.None) {
			iconBuilder.Append("{Mute}");
		} else if (pb.IsTalking) {
			iconBuilder.Append("{Talk}");
		}
		
		bool dead = false;
		if (!ranked) {
			if (!InStage) {
				bool isAssigned=npb!=null && npb.SelectedTeam.HasValue;
				if (isAssigned) {
					bool isSurvivor = npb.SelectedTeam == Teams.Survivors;
					bool isWoman=false;
					bool isRandom=npb.SelectedCharacter==null;
					if (isSurvivor && npb.SelectedCharacter is SurvivorDefinition && ((SurvivorDefinition)npb.SelectedCharacter).IsWoman) {
						isWoman=true;
					}
					iconBuilder.Append(isSurvivor ? (isWoman ? " {SurvivorWoman}" : " {Survivor}") : " {Monster}");
					if (isRandom) {
						iconBuilder.Append("{Random}");
					}
				} else {
					iconBuilder.Append(" {Random}");
				}
			} else if (BaseStageScript.HasInstance) {
				EntityController c = StageScript.Instance.GetCharacterFromSlot(pb.slot);
				if (c!=null) {
					bool isSurvivor = c.Data.Team == Teams.Survivors;
					bool isWoman=false;
					if (isSurvivor && c.Data.Definition is SurvivorDefinition && ((SurvivorDefinition)c.Data.Definition).IsWoman) {
						isWoman=true;
					}
					iconBuilder.Append(isSurvivor ? (isWoman ? " {SurvivorWoman}" : " {Survivor}") : " {Monster}");
					if (c.Data.Team == Teams.Survivors) {
						dead=!((SurvivorData)c.Data).IsAlive;
					}
				}
			}
		}

		if (pb.IsHost) {
			iconBuilder.Append(" {Host}");
		}

		bool showPing=false;
		showPing = !pb.IsHost;
		// The displayed ping is half the round trip in milliseconds. For example, ServerRTT 0.3 s
		// gives 300/2 = 150, which is below 175 and shows the medium icon in orange. The host gets
		// no ping icon and a zero-width label.
		int lp = Mathf.RoundToInt(pb.ServerRTT*1000)/2;
		if (!pb.IsHost) {
			if (lp < 75) {
				iconBuilder.Append(" {PingGood}");
				PingLabel.color = Color.green;
			} else if (lp < 175) {
				iconBuilder.Append(" {PingMedium}");
				PingLabel.color = new Color(1.0f, 0.66f, 0);
			} else {
				iconBuilder.Append(" {PingBad}");
				PingLabel.color = Color.red;
			}
		}
		
		if (IconLabel!=null) {
			IconLabel.text=iconBuilder.ToString();
		}
		if (PingLabel!=null) {
			if (showPing) {
				PingLabel.width = PingLabelWidth;
				PingLabel.text = GameMath.IntToString(lp);
			} else {
				PingLabel.width = 0;
				PingLabel.text = string.Empty;
			}
		}
		if (Gamerpic!=null) {
			Gamerpic.mainTexture = pb.Gamer.GetTexture(default(GamerTextureSize));
		}
		

		if (Gamertag!=null) {
			Gamertag.color = dead ? DeadColor : Color.white;
			if (dead) {
				Gamertag.text="[s]"+pb.Gamer.Gamertag+"[/s]";
			} else {
				Gamertag.text=pb.Gamer.Gamertag;
			}
		}
	}
	
	private void Update() {
		widget.alpha=0;
		iconBuilder.Length = 0;

		if (MilkNetworkManager.singleton!=null) {
			updateOnline();
		}
		
		// If this tag was selected and just became less visible, an up-arrow OnKey message is sent
		// to any receiver on this object.
		if (mbc != null && mbc.selectedObject == this.gameObject && widget.alpha < lastAlpha) {
			this.SendMessage("OnKey", KeyCode.UpArrow, SendMessageOptions.DontRequireReceiver);
		}
		lastAlpha=widget.alpha;
	}
}
