/*
 * Monster perk that makes the monster immune to light while it stands still. Update recomputes
 * ImmuneToLight every frame: it is cleared whenever a catchable survivor is within MinRadius, and
 * otherwise it depends on the monster's state and speed.
 */
using System;
using UnityEngine;

namespace Logic.Perks {

	[CreateAssetMenu(menuName = "Definitions/Perks/Monster/ImmuneToStunWhenStopped")]
	public class ImmuneToStunWhenStopped : MonsterPerk {
		public float MinRadius = 5;

		public override string Description {
			get {
				return String.Format(base.Description, "[FFDD22]" + MinRadius + "[-]");
			}
		}

		public override MonsterPerkInstance CreateInstance (MonsterData survivor) {
			return new Instance (survivor, this);
		}

		public class Instance : MonsterPerkInstance {
			private CharacterController characterController;

			/// <summary>
			/// A speed below 0.1 counts as stopped.
			/// </summary>
			private const float StoppedThreshold = 0.1f;

			private ImmuneToStunWhenStopped definition;

			private float lastEnabled = -1000;

			public Instance(MonsterData monster, ImmuneToStunWhenStopped definition) : base(monster) {
				this.definition = definition;
				// Cached once; Update reads this controller's velocity.
				this.characterController = monster.Controller.Movement.FirstPersonController.CharacterController;
			}

			#region implemented abstract members of MonsterPerkInstance

			public override void Update () {
				float distance;
				var controller = this.monster.Controller.GetNearestCatchableSurvivor(false, out distance);
				// A catchable survivor closer than MinRadius cancels the immunity whatever the
				// monster is doing.
				if (controller != null && distance < definition.MinRadius) {
					this.monster.ImmuneToLight = false;
					return;
				}

				switch (this.monster.State) {
				case MonsterData.MonsterStates.Teleported:
				case MonsterData.MonsterStates.TeleportedLong:
				case MonsterData.MonsterStates.UsingPower:
				case MonsterData.MonsterStates.Standard:
					// A speed of 0.05 gives immunity and 0.2 does not.
					this.monster.ImmuneToLight = this.characterController.velocity.magnitude < StoppedThreshold;
					break;
				default:
					// All other states clear the immunity.
					this.monster.ImmuneToLight = false;
					break;
				}
			}

			#endregion
		}

	}
}
