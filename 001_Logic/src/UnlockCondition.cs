/*
 * Pairs an unlock stat with the value it needs; IsMonster is true only for the two Monster_ stats,
 * and UnlockedByDefault only for Unlocked.
 */
using UnityEngine;
using System;

[Serializable]
public struct UnlockCondition
{

	public UnlockStats UnlockStat;

	public int StatValueNeeded;

	public bool IsMonster
	{
		get
		{
			switch (UnlockStat)
			{
				case UnlockStats.Monster_PlaceTotem:
				case UnlockStats.Monster_KillSurvivors:
					return true;

				default:
					return false;
			}
		}
	}

	public bool UnlockedByDefault
	{
		get
		{
			return UnlockStat == UnlockStats.Unlocked;
		}
	}

	public enum UnlockStats
	{
		/// <summary>
		/// Unlocked is the first member (value 0), so a default-valued condition counts as unlocked
		/// by default.
		/// </summary>
		Unlocked,

		// Survivor
		Survivor_FindTapes,
		Survivor_WalkKilometers,
		Survivor_Shout,
		Survivor_ThrowLightsticks,
		Survivor_Die,
		Survivor_FlashMonster,
		Survivor_WinGames,
		Survivor_UseCompass,
		Survivor_DisableTotem,

		// Monster
		Monster_PlaceTotem,
		Monster_KillSurvivors
	}
}
