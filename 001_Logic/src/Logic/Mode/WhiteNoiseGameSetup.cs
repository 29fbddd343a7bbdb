/*
 * Sets up a single-player WhiteNoise game for one player index and builds that mode's persistent
 * data from this setup.
 */
using UnityEngine;
using Lorrevia;
using Lorrevia.GameUtils.Mode;
using Lorrevia.Utils;

namespace Logic.Mode {
	class WhiteNoiseGameSetup : SinglePlayerSetup<GameMode> {
		public WhiteNoiseGameSetup (PlayerIndex playerIndex) : base(Mode.GameMode.WhiteNoise, playerIndex)	{
		}

		#region implemented abstract members of GameSetup

		public override IPersistentGameData SetupPersistentData () {
			return new WhiteNoisePersistentGameData (this);
		}
		#endregion
	}
}
