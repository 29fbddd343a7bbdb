/*
 * Places one lobby character preview at a scene pivot chosen by team and slot index, and keeps it
 * in step with the networked player who fills that slot. Init must run first: it moves the object
 * onto the pivot, creates two anchor children, and spawns a floating name label and a stats label
 * under the panel root that follow those anchors. Each frame, Update picks the player for the slot
 * from the network player list and decides which clothing and flashlight the local player may see.
 * It rebuilds the preview model only when the assignment, clothing or flashlight changes. For
 * survivors, UpdateDetails fills two sorted stat lists and UpdateDetailsLabel cycles their top
 * entries on the stats label.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Text;
using Lorrevia.Game;
using Lorrevia.GameUtils;
using Lorrevia.Utils;

/// <summary>
/// Shows a player's character preview, name and main stats at a lobby pivot.
/// </summary>
internal class LobbyPlayerPreview : MonoBehaviour
{
	private Teams team;
	
	private int index;
	
	private GameObject lobbyPlayerName;
	
	private UILabel lobbyPlayerNameLabel;
	
	private GameObject nameTargetTransform;
	
	private GameObject detailsTargetTransform;
	
	private GameObject spotLight;
	
	private GameObject lobbyPlayerDetails;
	
	private UILabel lobbyPlayerDetailsLabel;
	
	private GameObject placeholder;
	
	/// <summary>
	/// Instantiated character model; Update destroys and replaces it whenever the assignment,
	/// clothing or flashlight changes.
	/// </summary>
	private GameObject previewInstance;
	
	/// <summary>
	/// Values from the previous frame; Update compares against them so the preview is not rebuilt
	/// every frame.
	/// </summary>
	private ClothingDefinition lastClothing;
	
	private FlashlightDefinition lastFlashlight;
	
	private bool wasAssigned;
	
	/// <summary>
	/// Reused between calls: UpdateDetails refills them with stats above and below the thresholds,
	/// and UpdateDetailsLabel reads their first two entries.
	/// </summary>
	private List<IGalleryHandler.CharacterStatData> tempPositiveStatData = new List<IGalleryHandler.CharacterStatData>(8);
	
	private List<IGalleryHandler.CharacterStatData> tempNegativeStatData = new List<IGalleryHandler.CharacterStatData>(8);
	
	/// <summary>
	/// Reused by UpdateDetailsLabel, which clears it each call, so no new builder is made per
	/// frame.
	/// </summary>
	private StringBuilder sb = new StringBuilder();

	/// <summary>
	/// Must be called before the first Update, because Update and OnDestroy use the objects created
	/// here.
	/// </summary>
	public void Init(Teams team, int index) {
		this.team = team;
		this.index = index;

		// The pivot name combines team and index, e.g. Survivors and 2 give
		// "LobbySurvivorsPivot2"; a matching object must exist in the scene, since its transform
		// is read at once.
		placeholder = GameObject.Find("Lobby"+team+"Pivot"+index);
		transform.position = placeholder.transform.position;
		transform.rotation = placeholder.transform.rotation;
		
		// Anchor for the name label above the head; Update moves it to the character's height once
		// a clothing definition is known.
		nameTargetTransform = new GameObject("Target");
		nameTargetTransform.transform.parent = transform;
		nameTargetTransform.transform.localPosition = new Vector3(0, 1.9f, 0);
		nameTargetTransform.transform.localRotation = Quaternion.identity;

		detailsTargetTransform = new GameObject("Target");
		detailsTargetTransform.transform.parent = transform;
		detailsTargetTransform.transform.localPosition = new Vector3(0, 0.45f, 0);
		detailsTargetTransform.transform.localRotation = Quaternion.identity;
		
		lobbyPlayerName = Resources.Load<GameObject>("UI/Menu/LobbyPlayerName");
		// Parented under the panel root rather than this object, so the follow component keeps it
		// over the anchor on screen; this is why OnDestroy removes it explicitly.
		lobbyPlayerName = Instantiate<GameObject>(lobbyPlayerName, PanelManager.Instance.transform);
		lobbyPlayerName.transform.localScale = Vector3.one;
		lobbyPlayerName.GetComponent<MilkUIFollowTarget>().target = nameTargetTransform.transform;
		
		lobbyPlayerNameLabel = lobbyPlayerName.GetComponentInChildren<UILabel>();
		
		
		
		lobbyPlayerDetails = Resources.Load<GameObject>("UI/Menu/LobbyPlayerStats");
		lobbyPlayerDetails = Instantiate<GameObject>(lobbyPlayerDetails, PanelManager.Instance.transform);
		lobbyPlayerDetails.transform.localScale = Vector3.one;
		lobbyPlayerDetails.GetComponent<MilkUIFollowTarget>().target = detailsTargetTransform.transform;

		lobbyPlayerDetailsLabel = lobbyPlayerDetails.GetComponentInChildren<UILabel>();
		lobbyPlayerDetailsLabel.text = String.Empty;

		// Only survivor slots get a spotlight; it starts off, and Update turns it on while a
		// player with a gamer fills the slot.
		if (team==Teams.Survivors) {
			GameObject lightObject = Resources.Load<GameObject>("LobbyCharacterLight");
			spotLight = Instantiate<GameObject>(lightObject, transform, false);
			spotLight.SetActive(false);
		}
	}
	
	private void Start() {
	}
	
	/// <summary>
	/// Hides the floating UI and the light; the preview model itself stays, and Update keeps
	/// running and sets the spotlight again from its own checks.
	/// </summary>
	public void Disable() {
		if (lobbyPlayerName!=null) lobbyPlayerName.gameObject.SetActive(false);
		if (lobbyPlayerDetails!=null) lobbyPlayerDetails.gameObject.SetActive(false);
		if (spotLight!=null) spotLight.SetActive(false);
	}
	
	public void Enable() {
		if (lobbyPlayerName!=null) lobbyPlayerName.gameObject.SetActive(true);
		if (lobbyPlayerDetails!=null) lobbyPlayerDetails.gameObject.SetActive(true);
		if (spotLight!=null) spotLight.SetActive(true);
	}
	
	/// <summary>
	/// The labels live under the panel root, not under this object, so they are not destroyed with
	/// it; the anchors and spotlight are children and go with it.
	/// </summary>
	private void OnDestroy() {
		if (lobbyPlayerName!=null) Destroy(lobbyPlayerName);
		if (lobbyPlayerDetails!=null) Destroy(lobbyPlayerDetails);
	}

	/// <summary>
	/// Builds the survivor stat lists shown above the character. The outer loop makes two passes
	/// over stat indices 0 to 9: pass 0 collects stats whose value, truncated to int, is above 4,
	/// and pass 1 those below 2, so values 2 to 4 appear in neither list.
	/// </summary>
	private void UpdateDetails(SurvivorClothingDefinition cd, SurvivorDefinition character, FlashlightDefinition fd) {
		StringBuilder positive = new StringBuilder();

		int negLevel = 2;
		int posLevel = 4;

		tempPositiveStatData.Clear();
		tempNegativeStatData.Clear();
		
		bool drawn = false;
		for (int l=0;l<2;l++) {
			if (drawn) {
				positive.AppendLine();
			}
			drawn = false;
			for (int s=0;s<10;s+=1) {
				SurvivorStats stat = (SurvivorStats)s;
				
				if (stat == SurvivorStats.None) continue;
				
				IGalleryHandler.CharacterStatData cstat;
				// With a flashlight, the plain Flashlight stat is replaced by the two
				// flashlight-derived entries; without one, indices from FakeStats.Battery upward
				// are skipped.
				if (fd!=null) {
					if (stat == SurvivorStats.Flashlight) continue;
					
					// Both flashlight entries are derived from the flashlight's Battery value and
					// the character's Flashlight stat with the given clothing.
					if (s==(int)GalleryStatHandler.FakeStats.Battery) {
						cstat = GalleryFlashlightHandler.GetFlashlightStatValue("Battery", fd.Battery, character.GetStat(SurvivorStats.Flashlight, cd));
					} else if (s==(int)GalleryStatHandler.FakeStats.BatteryRange) {
						cstat = GalleryFlashlightHandler.GetFlashlightStatValue("Range", fd.Battery, character.GetStat(SurvivorStats.Flashlight, cd));
					} else {
						cstat = new IGalleryHandler.CharacterStatData(stat.ToString(), character.GetStat(stat, cd), fd.GetStat(stat), true, stat);
					}
				} else {
					if (s >= (int)GalleryStatHandler.FakeStats.Battery) continue;
					cstat = new IGalleryHandler.CharacterStatData(stat.ToString(), character.GetStat(stat, cd), character.GetStat(stat, cd), false, stat);
				}
				if (l==1) {
					if ((int)cstat.NewValue < negLevel) {
						tempNegativeStatData.Add(cstat);
					}
				} else {
					if ((int)cstat.NewValue > posLevel) {
						tempPositiveStatData.Add(cstat);
					}
				}
			}
		}

		// Positive stats end up highest first and negative ones lowest first, so the label shows
		// the strongest strengths and weaknesses.
		tempPositiveStatData.Sort(SortStatsPos);
		tempNegativeStatData.Sort(SortStatsNeg);
		
		lobbyPlayerDetailsLabel.text = positive.ToString();
	}

	/// <summary>
	/// Sorts by value, highest first, and breaks ties by GetStatValue, higher priority first.
	/// Example: Speed 5 and Stealth 5 are equal on value, then Speed (7) sorts before Stealth (2).
	/// </summary>
	private int SortStatsPos(IGalleryHandler.CharacterStatData c1, IGalleryHandler.CharacterStatData c2) {
		if ((int)c1.NewValue > (int)c2.NewValue) return -1;
		if ((int)c1.NewValue < (int)c2.NewValue) return 1;

		int c1v = GetStatValue(c1.Stat);
		int c2v = GetStatValue(c2.Stat);
		
		return c2v.CompareTo(c1v);
	}

	/// <summary>
	/// Sorts by value, lowest first, so the weakest stat leads; ties use the same priority order as
	/// SortStatsPos.
	/// </summary>
	private int SortStatsNeg(IGalleryHandler.CharacterStatData c1, IGalleryHandler.CharacterStatData c2) {
		if ((int)c1.NewValue > (int)c2.NewValue) return 1;
		if ((int)c1.NewValue < (int)c2.NewValue) return -1;
		
		int c1v = GetStatValue(c1.Stat);
		int c2v = GetStatValue(c2.Stat);
		
		return c2v.CompareTo(c1v);
	}

	/// <summary>
	/// Fixed tie-break priority per stat; a null stat and any stat not listed get 0 and sort last
	/// among equal values.
	/// </summary>
	private int GetStatValue(SurvivorStats? s) {
		if (!s.HasValue) return 0;

		switch (s.Value) {
		case SurvivorStats.Speed:
			return 7;
		case SurvivorStats.Endurance:
			return 6;
		case SurvivorStats.Bravery:
			return 4;
		case SurvivorStats.Flashlight:
			return 5;
		case SurvivorStats.Exploration:
			return 3;
		case SurvivorStats.Stealth:
			return 2;
		case SurvivorStats.Vitality:
			return 1;
		}
		return 0;
	}

	/// <summary>
	/// Alternates between the positive and negative lists every four seconds of real time. Example:
	/// at 5 s, 5/4 = 1.25 rounds to 1, which is odd, so negatives show; at 7 s, 1.75 rounds to 2,
	/// which is even, so positives show. At most two entries appear, with a line break after the
	/// first, and an empty list leaves the label blank for that phase.
	/// </summary>
	private void UpdateDetailsLabel() {
		sb.Length = 0;

		bool wasNegative = false;
		bool positiveOrNegative = (Mathf.RoundToInt(Time.realtimeSinceStartup/4) % 2) == 0;
		if (positiveOrNegative) {
			for (int i=0;i<Math.Min(tempPositiveStatData.Count, 2);i++) {
				IGalleryHandler.CharacterStatData cd = tempPositiveStatData[i];
				// The bracketed hex codes are label color markup: green here for strengths, red in
				// the negative branch.
				sb.Append("[11FF77]");
				sb.Append("+").Append(cd.Name);
				if (i==0) sb.AppendLine();
			}
		} else {
			for (int i=0;i<Math.Min(tempNegativeStatData.Count, 2);i++) {
				IGalleryHandler.CharacterStatData cd = tempNegativeStatData[i];
				sb.Append("[FF1111]");
				sb.Append("-").Append(cd.Name);
				if (i==0) sb.AppendLine();
			}
		}
		lobbyPlayerDetailsLabel.text = sb.ToString();
	}

	/// <summary>
	/// Resolves each frame which network player occupies this slot, then refreshes the name,
	/// spotlight and preview.
	/// </summary>
	private void Update() {
		WhiteNoiseNetworkPlayerBehaviour nb = null;

		int indexCounter = 0;
		bool hasGamer = false;
		bool add1ForMonster = false;
		bool localIsSurvivor = false;
		if (MilkNetworkManager.singleton != null) {
			// In this first pass, players who picked this team are counted in list order, and the
			// one whose count equals index takes the slot. The pass also records whether anyone
			// picked Monster and whether the local player is a survivor.
			foreach (MilkNetworkPlayerBehaviour pb in MilkNetworkManager.singleton.PlayerList) {
				if (pb == null) continue;

				WhiteNoiseNetworkPlayerBehaviour w = pb.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();
				if (w.SelectedTeam.HasValue) {
					if (!hasGamer) {
						if (w.SelectedTeam.Value == team) {
							if (indexCounter == index) {
								nb = w;
								hasGamer = true;
							} else {
								indexCounter += 1;
							}
						}
					}
					if (w.SelectedTeam == Teams.Monster) {
						add1ForMonster = true;
					}
					if (w.isLocalPlayer) {
						localIsSurvivor = w.SelectedTeam.HasValue && w.SelectedTeam.Value == Teams.Survivors;
					}
				}
			}

			// Falls back to players without a team. Outside coop, the first unassigned player goes
			// to the monster slot, and survivor slots keep counting after the survivors already
			// placed, offset by one unless someone picked Monster. Example, non-coop, index 0, no
			// team picks: the first unassigned player gives 0-1 = -1, which does not match, so the
			// counter becomes 1; the second gives 1-1 = 0 and fills survivor slot 0. In coop, the
			// monster slot takes no fallback player and survivor matching has no offset.
			if (!hasGamer) {
				//if no player was found due to select team, default to assigning them by list order.
				bool coop = false;
				if (MilkNetworkManager.singleton.ServerBehaviour!=null) {
					WhiteNoiseNetworkServerBehaviour sb = MilkNetworkManager.singleton.ServerBehaviour.GetComponent<WhiteNoiseNetworkServerBehaviour>();
					coop = sb.IsCoop;
				}
				
				if (!coop || team!=Teams.Monster) {
					int totalIndex = indexCounter;
					if (!coop) totalIndex += (add1ForMonster ? 1 : 0);
					foreach (MilkNetworkPlayerBehaviour pb in MilkNetworkManager.singleton.PlayerList) {
						if (pb == null) continue;

						WhiteNoiseNetworkPlayerBehaviour w = pb.GetComponent<WhiteNoiseNetworkPlayerBehaviour>();

						if (!w.SelectedTeam.HasValue) {
							if (team == Teams.Monster) {
								nb = w;
								hasGamer = true;
								break;
							} else if (totalIndex-(coop ? 0 : 1) == index) {
								nb = w;
								hasGamer = true;
								break;
							}
							totalIndex += 1;
						}
					}
				}
			}
		}

		// Other players' monster clothing is hidden, and survivor clothing is hidden unless the
		// local player is a survivor; a null definition makes the preview use the generic random
		// preview prefab.
		ClothingDefinition cd = null;
		if (nb!=null) {
			if (!nb.isLocalPlayer && team == Teams.Monster) {
				cd = null;
			} else if (team == Teams.Survivors && !localIsSurvivor) {
				cd = null;
			} else {
				cd = nb.SelectedClothing;
			}
		}

		// The flashlight follows the same survivor visibility rule; fdIndex later selects the
		// skin's color variation.
		FlashlightDefinition fd = null;
		int fdIndex = 0;
		if (nb!=null) {
			if (team == Teams.Survivors && !localIsSurvivor) {
				fd = null;
			} else {
				fd = nb.SelectedFlashlight;
				fdIndex = nb.SelectedFlashlightSkin;
			}
		}


		WhiteNoiseNetworkPlayerBehaviour n = null;
		IGamer g = null;
		if (hasGamer) {
			n = nb;
			g = n.GetComponent<MilkNetworkPlayerBehaviour>().Gamer;
		}

		// The name and spotlight show only when the slot's player has a gamer.
		if (hasGamer && g!=null) {
			lobbyPlayerNameLabel.alpha = 1;
			lobbyPlayerNameLabel.text = g.Gamertag;
			if (spotLight!=null) spotLight.SetActive(true);
		} else {
			lobbyPlayerNameLabel.alpha = 0;
			if (spotLight!=null) spotLight.SetActive(false);
		}

		// Rebuilds only when the assignment, clothing or flashlight differs from the last frame; a
		// rebuild destroys the previous model and clears the stat label.
		if (hasGamer != wasAssigned || lastClothing != cd || lastFlashlight != fd) {
			lastClothing = cd;
			lastFlashlight = fd;
			if (previewInstance!=null) Destroy(previewInstance.gameObject);

			lobbyPlayerDetailsLabel.text = string.Empty;

			if (hasGamer) {
				GameObject previewObject;
				if (lastClothing!=null) {
					ClothingResources res = CharacterManager.LoadClothingResources(lastClothing);
					previewObject = res.Prefab;
				} else {
					previewObject = Resources.Load<GameObject>(team==Teams.Survivors ? "Characters/RandomSurvivorPreview" : "Characters/RandomMonsterPreview");
				}

				//Create character preview
				previewInstance = Instantiate<GameObject>(previewObject, placeholder.transform.position, placeholder.transform.rotation);

				// Parented after spawning at the pivot, so the scale set below is local to this
				// object.
				previewInstance.transform.parent = transform;

				if (cd != null) {
					CharacterDefinition character = CharacterManager.GetCharacter(cd.CharacterId);
					if (character!=null) {
						Vector3 localScale = character.Scale;
						previewInstance.transform.localScale = localScale;
						// Labels follow the character's height: the name sits 0.18 and the stats
						// 0.1 above it, e.g. Height 1.7 puts the name anchor at 1.88.
						nameTargetTransform.transform.localPosition = new Vector3(0.0f, character.Height+0.18f, 0.0f);
						detailsTargetTransform.transform.localPosition = new Vector3(0.0f, character.Height+0.1f, 0.0f);

						if (cd.Team == Teams.Survivors) {
							// Stat details are computed only for survivor clothing; these casts
							// yield null when the definitions are not survivor types.
							UpdateDetails((object)cd as SurvivorClothingDefinition, (object)character as SurvivorDefinition, fd);
						}
					}
				} else if (team==Teams.Monster) {
					// Scaling by 1/0.875, about 1.143, undoes that default so the lobby monster
					// shows at full size.
					float scaleCompensation = (1.0f/0.875f);//0.875f is the default scale of monsters in ingame.
					previewInstance.transform.localScale = new Vector3(scaleCompensation, scaleCompensation, scaleCompensation);
					
					nameTargetTransform.transform.localPosition = new Vector3(0.0f, 1.9f+0.25f, 0.0f);
				} else {
					nameTargetTransform.transform.localPosition = new Vector3(0.0f, 1.9f, 0.0f);
				}

				//Render flashlights and stuff...
				if (team == Teams.Survivors && cd != null) {
					Animator animator = previewInstance.GetComponentInChildren<Animator>();
					LookAtIK ik = animator.gameObject.GetComponent<LookAtIK>();
					if (ik != null) {
						ik.LookAtWeights = Vector3.zero;
					}

					// The flashlight model is attached under the character's flashlight root and
					// reset to its local origin. A chosen flashlight also sets its skin and its
					// grip, while the fallback uses grip 0; both set animator layer 3 to full
					// weight.
					GameObject flashlightRoot = CharacterBody.GetFlashlightRoot(previewInstance, (SurvivorDefinition)CharacterManager.GetCharacter(cd.CharacterId));

					if (fd != null) {
						FlashlightResources res = CharacterManager.LoadFlashlightResources(fd);
						
						GameObject flashlightModelInstance = Instantiate<GameObject>(res.Prefab);
						flashlightModelInstance.transform.parent = flashlightRoot.transform;
						SceneUtils.Reset(flashlightModelInstance.transform);
						
						FlashlightScript flashlightScript = flashlightModelInstance.GetComponent<FlashlightScript>();
						// fdIndex must be a valid index into ColorVariations.
						flashlightScript.SetSkin(res.ColorVariations[fdIndex]);
						
						animator.SetInteger(CharacterAnimation.ParamGripState, (int)flashlightScript.Grip);
						animator.SetLayerWeight(3, 1.0f);
					} else {
						GameObject flashlightModelInstance = Instantiate<GameObject>(Resources.Load<GameObject>("Characters/RandomFlashlightPreview"));
						flashlightModelInstance.transform.parent = flashlightRoot.transform;
						SceneUtils.Reset(flashlightModelInstance.transform);

						animator.SetInteger(CharacterAnimation.ParamGripState, 0);
						animator.SetLayerWeight(3, 1);
					}

					CharacterAnimation.Init();
					
					animator.SetInteger(CharacterAnimation.ParamBodyState, (int)CharacterAnimation.BodyStates.Lobby);
					
					CharacterAnimation characterAnimation = previewInstance.GetComponentInChildren<CharacterAnimation>();
					characterAnimation.SetDefaultAnimation(CharacterAnimation.BodyStates.Lobby);
					// The animator is advanced one second and then by a further random time, so
					// previews of several players are not posed in lockstep.
					animator.Update(1.0f);
					
					animator.Update(GameMath.Random.NextFloat(1000));
				}

				// Frees assets no longer referenced, such as those of the model destroyed above;
				// this runs only on a rebuild.
				Resources.UnloadUnusedAssets();
			}
		}

		// Refreshed every frame so the label keeps alternating between its positive and negative
		// phases.
		if (hasGamer && cd != null && cd.Team == Teams.Survivors) {
			UpdateDetailsLabel();
		}
		wasAssigned = hasGamer;
	}
}
