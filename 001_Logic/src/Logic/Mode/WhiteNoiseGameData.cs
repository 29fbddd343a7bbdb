/*
 * Turns the saved setup into the next stage's parameters, listens to that stage's events, and
 * records the local player's results. PrepareNextStage builds StageParameters from the persistent
 * data. SetStage then subscribes handlers, and when the game starts they hook the local monster's
 * catches or the local survivor's battery charges and unlock awards as they happen.
 * SetLastRoundScore has to run before FinishStage, because the experience, end-of-match awards and
 * rank update are skipped while lastRoundScore is null. The finish event stores the gameFinished
 * and disconnect flags before FinishStage passes them to UpdateRank, and the award, stat and
 * game-stat saves run on every finish.
 */
using System;
using UnityEngine;
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Game.Awards;
using Lorrevia.Game.Stats;
using Lorrevia.Utils;

namespace Logic.Mode {
	class WhiteNoiseGameData : GameData<WhiteNoisePersistentGameData, StageScript> {
		/// <summary>
		/// Same object handed to the base constructor, kept here with its concrete type so
		/// SpawnList, IsOnline, Setup and the other mode fields can be read.
		/// </summary>
		protected WhiteNoisePersistentGameData persistentData;
		private StageParameters stageParameters;
		private bool subscribedEvents;
		/// <summary>
		/// Written by stage_OnGameFinished just before FinishStage runs, and read only when
		/// FinishStage passes it to UpdateRank.
		/// </summary>
		private bool gameFinished;
		private bool disconnect;
		/// <summary>
		/// Stays null until SetLastRoundScore is called; FinishStage skips experience, end-of-match
		/// awards and rank while it is null.
		/// </summary>
		private Scoring lastRoundScore;

		public WhiteNoiseGameData (WhiteNoisePersistentGameData persistentData) : base(persistentData) {
			this.persistentData = persistentData;
		}

		public StageParameters StageParameters {
			get {
				return this.stageParameters;
			}
		}

		/// <summary>
		/// Handlers are added and never removed here, so calling this twice on the same stage
		/// subscribes each of them twice.
		/// </summary>
		public void SetStage(StageScript stage) {
			this.currentStage = stage;

			stage.OnStageFinished += this.stage_OnGameFinished;
			stage.OnStageAbandoned += this.stage_OnGameAbandoned;
			stage.OnResume += this.Stage_OnResume;
			stage.OnPause += this.stage_OnPause;
			stage.OnPlayerSet += this.stage_OnPlayerSet;
			stage.OnGameStarted += stage_OnGameStarted;

			stage.OnClearGoal += stage_OnClearGoal;
		}

		/// <summary>
		/// Only the local survivor counts, and only for a goal clear that also teleported the
		/// monster.
		/// </summary>
		void stage_OnClearGoal (SurvivorController arg1, GoalInstance arg2, bool monsterTeleported) {
			if (arg1.IsLocal && monsterTeleported) {
				UnlockAward("banish_creature_tape");
			}
		}

		/// <summary>
		/// Without a local character nothing is hooked and the ranked match is not started either.
		/// </summary>
		void stage_OnGameStarted () {
			if (!StageScript.Instance.HasLocalCharacter) {
				return;
			}

			// A monster player listens for catches and a survivor player for battery charges, so
			// each player only earns the awards for their own role.
			if (StageScript.Instance.LocalCharacter.IsMonster) {
				StageScript.Instance.Monster.Data.OnCatchSurvivor += Data_OnCatchSurvivor;
			} else if (StageScript.Instance.LocalCharacter.IsSurvivor) {
				((SurvivorController)StageScript.Instance.LocalCharacter).Data.OnBatteryCharged += Data_OnBatteryCharged;
			}

			this.StartMatch_Rank ();
		}

		/// <summary>
		/// Reads the local survivor's charge after the pickup, so a progress of 0.95 unlocks the
		/// award and 0.85 does not.
		/// </summary>
		void Data_OnBatteryCharged (SurvivorData survivor, PickableBattery obj) {
			if (((SurvivorController)StageScript.Instance.LocalCharacter).Data.BatteryLife.Progress >= 0.9f) {
				UnlockAward("pick_battery_fullcharge");
			}
		}

		/// <summary>
		/// Only subscribed for a local monster; one catch can unlock several of these awards at
		/// once.
		/// </summary>
		void Data_OnCatchSurvivor (SurvivorData obj, bool wasLosingEndurance, SurvivorData.SurvivorStates previousState) {
			if (wasLosingEndurance) {
				UnlockAward("catch_flashed");
			}

			// A positive dot product of the flattened forward vectors means the survivor faced
			// away from the monster, for example (0,1) and (0,1) give 1. Together with full
			// sanity and a working flashlight, that counts as unaware.
			if (!wasLosingEndurance && obj.Sanity.IsMaxedOut && !obj.IsFlashlightDisabled && Vector2.Dot(GameMath._XZ(obj.Controller.transform.forward), GameMath._XZ(StageScript.Instance.Monster.transform.forward)) > 0) {
				UnlockAward("catch_unaware");
			}

			// previousState is the survivor's state just before the catch.
			if (SurvivorData.IsPerformActionState(previousState)) {
				UnlockAward("catch_survivor_action");
			}

			if (previousState == SurvivorData.SurvivorStates.Crazy) {
				UnlockAward("catch_survivor_crazy");
			}
		}

		void stage_OnPlayerSet (GameObject obj) {
		}

		void stage_OnGameInit () {
		}

		void Stage_OnResume () {
		}

		void stage_OnPause () {
		}

		#region implemented abstract members of GameData

		/// <summary>
		/// Rebuilds the parameters from scratch, so every call replaces the previous stage's
		/// players and settings.
		/// </summary>
		public override void PrepareNextStage () {
			this.stageParameters = new StageParameters();
			this.stageParameters.Level = this.persistentData.NextLevel;
            this.stageParameters.GameMode = this.persistentData.GameMode;

			foreach (PlayerSpawnData data in this.persistentData.SpawnList) {
				// Online, the local slot becomes the local player, slots of 100 or more become AI
				// only on the host, and every other slot becomes a network player. On a client,
				// slot 100 is therefore a network player.
				if (this.persistentData.IsOnline) {
					if (data.Slot == MilkNetworkManager.singleton.LocalSlot) {
						this.stageParameters.Players.Add(new LocalPlayerSelection((this.persistentData.Setup.PlayerIndex), data.Slot, data.Team, data.Rank, data.Clothing, data.Flashlight, data.FlashlightSkin, data.Totem, data.TotemSkin, data.LightstickColor, data.SpawnPoint));
					} else if ((data.Slot >= 100) && MilkNetworkManager.singleton.IsHost) {
						this.stageParameters.Players.Add(new AIPlayerSelection(data.Slot, data.Team, data.Rank, data.Clothing, data.Flashlight, data.FlashlightSkin, data.Totem, data.TotemSkin, data.LightstickColor, data.SpawnPoint));
					} else {
						this.stageParameters.Players.Add(new NetworkPlayerSelection(data.Slot, data.Team, data.Rank, data.Clothing, data.Flashlight, data.FlashlightSkin, data.Totem, data.TotemSkin, data.LightstickColor, data.SpawnPoint));
					}
				} else {
					// Offline, slot 0 is the local player and every other slot is AI.
					if (data.Slot == 0) {
						this.stageParameters.Players.Add(new LocalPlayerSelection((this.persistentData.Setup.PlayerIndex), data.Slot, data.Team, data.Rank, data.Clothing, data.Flashlight, data.FlashlightSkin, data.Totem, data.TotemSkin, data.LightstickColor, data.SpawnPoint));
					} else {
						this.stageParameters.Players.Add(new AIPlayerSelection(data.Slot, data.Team, data.Rank, data.Clothing, data.Flashlight, data.FlashlightSkin, data.Totem, data.TotemSkin, data.LightstickColor, data.SpawnPoint));
					}
				}
			}

			this.stageParameters.SpawnPointGroup = this.persistentData.SpawnGroupIndex;
			this.stageParameters.Goals = this.persistentData.Goals;
			this.stageParameters.AudioRandSeed = this.persistentData.AudioRandSeed;
			this.stageParameters.Difficulty = this.persistentData.Difficulty;
			this.stageParameters.Batteries = this.persistentData.Batteries;
			this.stageParameters.Consumibles = this.persistentData.Consumibles;
		}

		/// <summary>
		/// The flags are stored in fields first because FinishStage takes no arguments and
		/// UpdateRank reads them from there.
		/// </summary>
		private void stage_OnGameFinished(bool gameFinished, bool disconnect) {
			this.gameFinished = gameFinished;
			this.disconnect = disconnect;

			FinishStage ();
		}

		#endregion

		public Scoring LastRoundScore {
			get {
				return lastRoundScore;
			}
		}

		/// <summary>
		/// Must be called before FinishStage for progression to run; it also logs a one-line total
		/// per side.
		/// </summary>
		public void SetLastRoundScore(Scoring scoring) {
			lastRoundScore = scoring;

			System.Text.StringBuilder str = new System.Text.StringBuilder ();

			str.AppendLine ("Game Ended. Scoring:");

			// A score without a monster entry is logged with survivor lines only.
			if (scoring.Monster != null) {
				str.AppendLine ("Monster: " + scoring.Monster.TotalScore);
			}
			foreach (var survivorScore in scoring.Survivors) {
				str.AppendLine ("Survivor " + survivorScore.Slot + ": " + survivorScore.TotalScore);
			}

			Debug.Log (str.ToString ());
		}

		void UnlockAward(string award) {
			AwardManager.Instance.UnlockAward (GameManager.MainPlayerIndex.Value, award);
		}

		/// <summary>
		/// Progression needs both a local character and a round score. The saves and
		/// base.FinishStage below run in either case.
		/// </summary>
		public override void FinishStage () {
			if (StageScript.Instance.HasLocalCharacter && lastRoundScore != null) {
				var playerSlot = StageScript.Instance.LocalCharacter.PlayerSlot;
				var playerTeam = StageScript.Instance.LocalCharacter.Data.Team;

				// Experience gained equals the local player's score for this round.
				PlayerProgressManager.Instance.IncExperience (lastRoundScore.GetScore (playerSlot));

				// Checked after experience is added, so a level-up earned this round counts; a
				// level of 12 unlocks both the level 5 and level 10 awards.
				if (PlayerProgressManager.Instance.PlayerLevel >= 5) {
					UnlockAward("reach_level_5");
				}
				if (PlayerProgressManager.Instance.PlayerLevel >= 10) {
					UnlockAward("reach_level_10");
				}
				if (PlayerProgressManager.Instance.PlayerLevel >= 25) {
					UnlockAward("reach_level_25");
				}

				// WinnerTeam can be empty (UpdateRank checks HasValue); an empty winner never
				// equals a team, so win awards are skipped.
				if (lastRoundScore.WinnerTeam == playerTeam) {
					// The one-survivor win awards also require an online match.
					if (StageScript.Instance.InitialSurvivorCount == 1 && persistentData.IsOnline) {
						if (playerTeam == Teams.Monster) {
							UnlockAward("win_1vs1_monster");
						} else if (playerTeam == Teams.Survivors) {
							UnlockAward("win_1vs1_survivor");
						}
					}

					// A MatchLength of 240 still qualifies; 241 does not.
					if (playerTeam == Teams.Monster && lastRoundScore.MatchLength <= 240) {
						UnlockAward("win_monster_fast");
					}

					// The cast relies on a local survivor-team character being a
					// SurvivorController.
					if (playerTeam == Teams.Survivors &&  ((SurvivorController)StageScript.Instance.LocalCharacter).Data.BatteryLife.IsEmpty) {
						UnlockAward("win_no_battery");
					}

					// Each level id maps to one award per team; "Ancient" maps to the ruins
					// awards, and an id not listed unlocks nothing.
					switch (StageScript.Instance.CurrentLevelDefinition.Id) {
					case "Garden":
						if (playerTeam == Teams.Survivors) {
							UnlockAward("win_garden_survivor");
						} else if (playerTeam == Teams.Monster) {
							UnlockAward("win_garden_monster");
						}
						break;
					case "Abbey":
						if (playerTeam == Teams.Survivors) {
							UnlockAward("win_abbey_survivor");
						} else if (playerTeam == Teams.Monster) {
							UnlockAward("win_abbey_monster");
						}
						break;
					case "Hospital":
						if (playerTeam == Teams.Survivors) {
							UnlockAward("win_hospital_survivor");
						} else if (playerTeam == Teams.Monster) {
							UnlockAward("win_hospital_monster");
						}
						break;
					case "Bunker":
						if (playerTeam == Teams.Survivors) {
							UnlockAward("win_bunker_survivor");
						} else if (playerTeam == Teams.Monster) {
							UnlockAward("win_bunker_monster");
						}
						break;
					case "Island":
						if (playerTeam == Teams.Survivors) {
							UnlockAward("win_island_survivor");
						} else if (playerTeam == Teams.Monster) {
							UnlockAward("win_island_monster");
						}
						break;
					case "College":
						if (playerTeam == Teams.Survivors) {
							UnlockAward("win_college_survivor");
						} else if (playerTeam == Teams.Monster) {
							UnlockAward("win_college_monster");
						}
						break;
					case "Ancient":
						if (playerTeam == Teams.Survivors) {
							UnlockAward("win_ruins_survivor");
						} else if (playerTeam == Teams.Monster) {
							UnlockAward("win_ruins_monster");
						}
						break;
					case "Castle":
						if (playerTeam == Teams.Survivors) {
							UnlockAward("win_castle_survivor");
						} else if (playerTeam == Teams.Monster) {
							UnlockAward("win_castle_monster");
						}
						break;
					}
				}

				// Uses the same 100 threshold that PrepareNextStage uses for AI slots, so a
				// monster in slot 100 or above blocks all of these awards.
				if (StageScript.Instance.InitialSurvivorCount == 4 && StageScript.Instance.Monster.PlayerSlot < 100) {
					UnlockAward("finish_4vs1");

					// A null survivor entry or any non-classic character, monster included,
					// cancels the classic award.
					if (StageScript.Instance.Survivors.Count == 4) {
						bool play4Vs1Classic = true;

						foreach (var survivor in StageScript.Instance.Survivors) {
							if (survivor == null) {
								play4Vs1Classic = false;
								break;
							}

							if (!survivor.Data.CharacterDefinition.IsClassic) {
								play4Vs1Classic = false;
								break;
							}
						}

						if (StageScript.Instance.Monster != null && !StageScript.Instance.Monster.Data.CharacterDefinition.IsClassic) {
							play4Vs1Classic = false;
						}

						if (play4Vs1Classic) {
							UnlockAward("play_4vs1_classic");
						}
					}

					if (lastRoundScore.WinnerTeam == playerTeam) {
						if (playerTeam == Teams.Monster) {
							UnlockAward("win_4vs1_monster");
						} else if (playerTeam == Teams.Survivors) {
							if (lastRoundScore.GetSurvivorScore (playerSlot).Survived) {
								// check if alone

								bool alone = true;
								foreach (var score in lastRoundScore.Survivors) {
									if (score.Survived && score.Slot != playerSlot) {
										alone = false;
										break;
									}
								}
								if (alone) {
									UnlockAward ("win_4vs1_survivor_alone");
								}
							}

							// Looks at every survivor score, the local player's included, so a
							// single death blocks the award.
							bool noDeaths = true;
							foreach (var score in lastRoundScore.Survivors) {
								if (!score.Survived) {
									noDeaths = false;
									break;
								}
							}
							if (noDeaths) {
								UnlockAward ("win_4vs1_no_deaths");
							}

							// Needs four current survivor entries, none null and every one a
							// woman.
							if (StageScript.Instance.Survivors.Count == 4) {
								bool allFemale = true;
								foreach (var survivor in StageScript.Instance.Survivors) {
									if (survivor == null) {
										allFemale = false;
										break;
									}

									if (!survivor.Data.CharacterDefinition.IsWoman) {
										allFemale = false;
										break;
									}
								}

								if (allFemale) {
									UnlockAward("win_4vs1_girls");
								}
							}
						}
					}
				}
	
				// Rank changes only for online matches; UpdateRank also ignores modes other than
				// Ranked.
				if (persistentData.IsOnline) {
                    UpdateRank(playerTeam, MilkNetworkManager.singleton.IsHost, this.gameFinished, this.disconnect);
                }

				// Progress is saved after the experience gain and the rank update.
				PlayerProgressManager.Instance.Save ();


				// Online, the local network player is refreshed so it shows the new level.
				if (persistentData.IsOnline && MilkNetworkManager.singleton.LocalPlayer != null) {
					MilkNetworkManager.singleton.LocalPlayer.GetComponent<WhiteNoiseNetworkPlayerBehaviour>().UpdateLevel();
				}
			}

			// These saves run even when the progression block above was skipped.
			AwardManager.Instance.Save ();
			StatManager.Instance.Save ();
			GameStats.Instance.Save ();

			base.FinishStage ();
		}

		void stage_OnGameAbandoned () {
		}

		#region Match types

		/// <summary>
		/// Rank is measured against the opposing side. A survivor uses the monster's rank, and a
		/// monster uses the survivors' average: ranks 10, 12, 14 and 15 give 51 / 4 = 12.75, which
		/// rounds to 13.
		/// </summary>
		private void StartMatch_Rank () {
			if (StageScript.Instance.GameMode != GameModes.Ranked) {
				return;
			}

			var team = StageScript.Instance.LocalCharacter.Data.Team;

			float rank = 0;

			if (team == Teams.Survivors) {
				rank = StageScript.Instance.Monster.Selection.Rank;
			} else {
				foreach (var survivor in StageScript.Instance.Survivors) {
					rank += survivor.Selection.Rank;
				}
				rank /= StageScript.Instance.Survivors.Count;
			}

			PlayerProgressManager.Instance.StartRankedMatch (team, Mathf.RoundToInt(rank));

			// Saved straight away, so the ranked match start is persisted before the match ends.
			PlayerProgressManager.Instance.Save ();
        }

        /// <summary>
        /// win is +1 or -1 from the local team's view and is scaled by 0.6 when the monster wins. A
        /// monster victory gives the monster 0.6 and each survivor -0.6, a survivor victory gives
        /// +1 and -1, and no winner gives 0.
        /// </summary>
        void UpdateRank(Teams ownTeam, bool isHost, bool gameFinished, bool disconnect) {
			if (lastRoundScore == null) {
				return;
			}

			if (lastRoundScore.GameMode != GameModes.Ranked) {
				return;
			}

			float win = 0;

			if (lastRoundScore.WinnerTeam.HasValue) {
				var team = lastRoundScore.WinnerTeam.Value;

				win =  team == ownTeam ? +1f : -1f;

				if (team == Teams.Monster) {
					win *= 0.6f;
				}
			}

			float rank = 0;

			// The opponent rank comes from the round score and is computed the same way as in
			// StartMatch_Rank.
			if (ownTeam == Teams.Survivors) {
				rank = lastRoundScore.Monster.Rank;
			} else {
				foreach (var survivorScore in lastRoundScore.Survivors) {
					rank += survivorScore.Rank;
				}
				rank /= lastRoundScore.Survivors.Count;
			}

			PlayerProgressManager.Instance.EndRankedMatch (ownTeam, Mathf.RoundToInt (rank), win, isHost, gameFinished, disconnect);
		}

		public override void DisposeStage () {
			base.DisposeStage ();
		}

		#endregion
	}
}
