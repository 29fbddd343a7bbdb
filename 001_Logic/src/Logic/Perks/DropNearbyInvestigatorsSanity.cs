/*
 * Monster perk that adds sanity loss, in every Update, to survivors near the monster. It acts only
 * while the monster is not losing endurance and is in one of the listed states. Outside terror,
 * only the closest eligible survivor within FarDistance is affected. In terror, every eligible
 * survivor within FarDistance plus TerrorExtraDistance is affected, and the rate is multiplied by
 * TerrorFactor. The rate is NearSanityPerSecond at NearDistance or closer and falls linearly to
 * FarSanityPerSecond at the outer edge.
 */
using System;
using UnityEngine;

namespace Logic.Perks {
	
	[CreateAssetMenu(menuName = "Definitions/Perks/Monster/DropNearbyInvestigatorsSanity")]
	public class DropNearbyInvestigatorsSanity : MonsterPerk {
		public float FarSanityPerSecond = 20;
		public float NearSanityPerSecond = 50;
		public float NearDistance = 8;
		public float FarDistance = 20;
		public float TerrorFactor = 1.5f;
		public float TerrorExtraDistance = 5;

		public override string Description {
			get {
				// Inserts FarDistance, rounded and wrapped in colour markup, into the base
				// description's placeholder.
				return String.Format(base.Description, "[FFDD22]" + Mathf.RoundToInt(FarDistance) + "[-]");
			}
		}

		public override MonsterPerkInstance CreateInstance (MonsterData survivor) {
			return new Instance (survivor, this);
		}

		public class Instance : MonsterPerkInstance {
			private DropNearbyInvestigatorsSanity definition;

			public Instance(MonsterData monster, DropNearbyInvestigatorsSanity definition) : base(monster) {
				this.definition = definition;
			}

			public override void Update () {
				if (this.monster.IsLosingEndurance) {
					return;
				}

				switch (this.monster.State) {
				case MonsterData.MonsterStates.Standard:
				case MonsterData.MonsterStates.Flashed:
				case MonsterData.MonsterStates.Catch:
				case MonsterData.MonsterStates.Teleported:
				case MonsterData.MonsterStates.TeleportedLong:
				case MonsterData.MonsterStates.PlacingTotem:
				case MonsterData.MonsterStates.UsingPower:
					break;
				default:
					return;
				}

				var isTerror = this.monster.IsTerror;

				if (!isTerror) {
					// Starting at FarDistance means survivors at or beyond that distance are never
					// picked.
					float closestDistance = definition.FarDistance;
					SurvivorController closest = null;

					foreach (SurvivorController survivor in StageScript.Instance.Survivors) {
						if (survivor == null) {
							continue;
						}

						if (!survivor.Data.IsAlive) {
							continue;
						}

						// Caught, crazy and released survivors are skipped, as are dead ones.
						switch (survivor.Data.State) {
						case SurvivorData.SurvivorStates.Caught:
						case SurvivorData.SurvivorStates.Crazy:
						case SurvivorData.SurvivorStates.Released:
							continue;
						}

						float dist = Vector3.Distance(survivor.transform.position, monster.Controller.transform.position);

						if (dist < closestDistance) {
							closest = survivor;
							closestDistance = dist;
						}
					}


					if (closest != null) {
						// isTerror is false in this branch, so the factor is 1. With the defaults,
						// a distance of 14 gives t = (14 - 8) / 12 = 0.5 and a rate of 35; any
						// distance under 8 clamps to 50.
						closest.Data.AdditionalSanityLossRate = Mathf.Lerp(definition.NearSanityPerSecond, definition.FarSanityPerSecond, Mathf.InverseLerp(definition.NearDistance, definition.FarDistance, closestDistance)) * (isTerror ? definition.TerrorFactor : 1);
					}
				} else {
					// isTerror is true here, so with the defaults the range is 20 + 5 = 25.
					float dist = definition.FarDistance + (isTerror ? definition.TerrorExtraDistance : 0);

					foreach (SurvivorController survivor in StageScript.Instance.Survivors) {
						if (survivor == null) {
							continue;
						}

						if (!survivor.Data.IsAlive) {
							continue;
						}

						switch (survivor.Data.State) {
						case SurvivorData.SurvivorStates.Caught:
						case SurvivorData.SurvivorStates.Crazy:
						case SurvivorData.SurvivorStates.Released:
							continue;
						}

						float distSurvivor = Vector3.Distance(survivor.transform.position, monster.Controller.transform.position);

						if (distSurvivor < dist) {
							// The interpolation runs out to the extended range. At 16.5, t = (16.5
							// - 8) / 17 = 0.5, so the rate is 35 * 1.5 = 52.5.
							survivor.Data.AdditionalSanityLossRate = Mathf.Lerp(definition.NearSanityPerSecond, definition.FarSanityPerSecond, Mathf.InverseLerp(definition.NearDistance, dist, distSurvivor)) * (isTerror ? definition.TerrorFactor : 1);
						}
					}
				}

				base.Update ();
			}
		}
	}
}
