using UnityEngine;

namespace Logic.Perks.Monster
{
	/// <summary>
    /// Modifies the max lives of all survivors so they have a differing max life amount.
	/// </summary>
    [CreateAssetMenu(menuName = "Definitions/Perks/Monster/Modify Survivor Lives")]
	public class ModifySurvivorLives : MonsterPerk 
	{
        public int Value;

        /// <summary>
        /// Creates the instance of the perk that runs in the game.
        /// </summary>
        /// <param name="monster">The monster the perk is being applied to.</param>
        /// <returns>The runtime instance.</returns>
        public override MonsterPerkInstance CreateInstance(MonsterData monster)
        {
            return new Instance(monster, this);
        }

        /// <summary>
        /// The runtime instance.
        /// </summary>
        public class Instance : MonsterPerkInstance
        {
            public Instance(MonsterData monster, ModifySurvivorLives definition)
                : base(monster)
            {
                // This adjusts every survivor present when the instance is created. Survivors
                // added later are not affected.
                foreach (SurvivorController survivor in StageScript.Instance.Survivors)
                {
                    // The maximum is clamped to at least 1, so a negative Value such as -5 on a
                    // maximum of 3 still leaves 1 life. Current lives are then refilled to the new
                    // maximum.
                    survivor.Data.Lives.MaxValue = Mathf.Max(1, survivor.Data.Lives.MaxValue + definition.Value);
                    survivor.Data.Lives.MaxOut();
                }
            }
        }
	}
}
