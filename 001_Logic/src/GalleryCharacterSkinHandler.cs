/*
 * Provides the gallery entries for one character's clothing skins, built from the character's
 * clothing list. The base class fills and sorts items, and every selectedIndex here indexes that
 * sorted list. The chosen skin is remembered in player progress as the hash of the clothing Id,
 * under a key made of the team name and the character Id. Stats, perks, tips, lock text and the
 * description are all built from the item at selectedIndex together with charDef. The preview
 * model is instantiated from loaded clothing resources and, when the skin is still locked but not
 * by DLC, is drawn in a locked material.
 */
using UnityEngine;
using System.Collections.Generic;

using Lorrevia.Utils;

public class GalleryCharacterSkinHandler : GalleryItemHandler<ClothingDefinition>
{
	/// <summary>
	/// The character whose skins are listed; it is fixed at construction and used to build the
	/// progress key, pick survivor or monster stats, and name the section.
	/// </summary>
	protected CharacterDefinition charDef;

	public GalleryCharacterSkinHandler(CharacterDefinition charDef) : base()
	{
		this.charDef = charDef;
	}
    protected override List<ClothingDefinition> GetItems()
    {
		return CharacterManager.GetClothingList(charDef);
    }

    /// <summary>
    /// Reads the stored hash for this character and returns the first clothing whose Id hashes to
    /// it, or null when none matches, for example when nothing was saved yet and 0 is stored.
    /// </summary>
    protected override ClothingDefinition GetDefaultItem()
    {
		// The key is "Monster_" or "Survivors_" followed by the character Id, and it must match
		// the key built in SaveDefaultClothing.
		int index = PlayerProgressManager.Instance.GetSelectedItemSkin(charDef.IsMonster ? Teams.Monster.ToString() + "_" + charDef.Id : Teams.Survivors.ToString() + "_" + charDef.Id);
		foreach (ClothingDefinition cd in CharacterManager.GetClothingList(charDef))
        {
            if (cd.Id.GetHashCode() == index)
            {
				return cd;
            }
        }
		return null;
    }

	/// <summary>
	/// Stores the clothing Id hash (0 for null) under the same team-and-character key that
	/// GetDefaultItem reads, then writes player progress to storage.
	/// </summary>
	protected void SaveDefaultClothing(ClothingDefinition cd)
	{
		PlayerProgressManager.Instance.SetSelectedItemSkin(charDef.IsMonster ? Teams.Monster.ToString() + "_" + charDef.Id : Teams.Survivors.ToString() + "_" + charDef.Id, cd != null ? cd.Id.GetHashCode() : 0);
		PlayerProgressManager.Instance.Save();
	}

    public override void PreloadModel(int selectedIndex)
    {
        CharacterManager.PreloadClothingResources(items[selectedIndex]);
    }

    /// <summary>
    /// Builds the preview by instantiating the clothing prefab scaled to its character, or returns
    /// null when the clothing resources do not load.
    /// </summary>
    public override GameObject GetSelectedModel(int selectedIndex, int selectedVariation)
	{
		ClothingDefinition cd = this.items[selectedIndex];
		ClothingResources clothing = CharacterManager.LoadClothingResources(cd);
		if (clothing != null)
		{
			GameObject go = GameObject.Instantiate(clothing.Prefab);
			go.transform.localScale = CharacterManager.GetCharacter(cd.CharacterId).Scale;

			// Only skins that are locked for a reason other than DLC get the locked look;
			// DLC-locked and unlocked skins keep their own materials.
			if (!PlayerProgressManager.Instance.IsUnlocked(cd) && !PlayerProgressManager.Instance.IsLockedDLC(cd))
			{
				Material lockedMat = Resources.Load<Material>("Materials/Locked");
				// Every child renderer gets the shared locked material, so no part of the model
				// shows its real skin.
				foreach (Renderer r in go.GetComponentsInChildren<Renderer>())
				{
					r.sharedMaterial = lockedMat;
				}

				Animator am = go.GetComponentInChildren<Animator>();
				LookAtIK lookAtIK = am.gameObject.GetComponent<LookAtIK>();
				if (lookAtIK != null )
				{
					// Zeroing the look-at weights stops the locked preview from turning its head.
					lookAtIK.LookAtWeights = Vector3.zero;
				}

			}

			return go;
		}
		return null;
	}

	/// <summary>
	/// Each entry pairs the survivor's base stat with the stat as changed by the clothing, under
	/// the stat's enum name.
	/// </summary>
	private IGalleryHandler.CharacterStatData GetSurvivorStat(SurvivorStats stat, SurvivorDefinition survivor, SurvivorClothingDefinition clothing)
	{
		return new IGalleryHandler.CharacterStatData(stat.ToString(), survivor.GetBaseStat(stat), survivor.GetStat(stat, clothing), false, stat);
	}

	/// <summary>
	/// A non-empty nameOverride replaces the enum name, which lets monster Speed use a label
	/// different from the survivor Speed entry.
	/// </summary>
	private IGalleryHandler.CharacterStatData GetMonsterStat(MonsterStats stat, MonsterDefinition monster, MonsterClothingDefinition clothing, string nameOverride = null)
	{
		string name = nameOverride;
		if(string.IsNullOrEmpty(name))
		{
			name = stat.ToString();
		}
		return new IGalleryHandler.CharacterStatData(name, monster.GetBaseStat(stat), monster.GetStat(stat, clothing));
	}

	/// <summary>
	/// Returns seven entries in a fixed order: survivor stats when charDef is a SurvivorDefinition,
	/// otherwise monster stats, each comparing the base value with the value for the selected
	/// clothing.
	/// </summary>
	public override List<IGalleryHandler.CharacterStatData> GetSelectedStats(int selectedIndex)
	{
		CharacterDefinition chardef = this.charDef;
		ClothingDefinition cloth = this.items[selectedIndex];
		List<IGalleryHandler.CharacterStatData> stats = new List<IGalleryHandler.CharacterStatData>();

		SurvivorDefinition survivor = chardef as SurvivorDefinition;
		if (survivor != null)
		{
			SurvivorClothingDefinition scd = cloth as SurvivorClothingDefinition;

			stats.Add(GetSurvivorStat(SurvivorStats.Speed, survivor, scd));
			stats.Add(GetSurvivorStat(SurvivorStats.Endurance, survivor, scd));
			stats.Add(GetSurvivorStat(SurvivorStats.Exploration, survivor, scd));
			stats.Add(GetSurvivorStat(SurvivorStats.Flashlight, survivor, scd));
			stats.Add(GetSurvivorStat(SurvivorStats.Bravery, survivor, scd));
			stats.Add(GetSurvivorStat(SurvivorStats.Stealth, survivor, scd));
			stats.Add(GetSurvivorStat(SurvivorStats.Vitality, survivor, scd));
		}
		else
		{
			MonsterDefinition monster = chardef as MonsterDefinition;
			MonsterClothingDefinition mcd = cloth as MonsterClothingDefinition;

			stats.Add(GetMonsterStat(MonsterStats.Horror, monster, mcd));
			stats.Add(GetMonsterStat(MonsterStats.Speed, monster, mcd, "MonsterSpeed"));
			stats.Add(GetMonsterStat(MonsterStats.Instinct, monster, mcd));
			stats.Add(GetMonsterStat(MonsterStats.Resistance, monster, mcd));
			stats.Add(GetMonsterStat(MonsterStats.Strength, monster, mcd));
			stats.Add(GetMonsterStat(MonsterStats.Power, monster, mcd));
			stats.Add(GetMonsterStat(MonsterStats.Totems, monster, mcd));
		}
		return stats;
	}

	/// <summary>
	/// Copies the character's perks into a list of the shared Perk type: survivor perks for a
	/// SurvivorDefinition, otherwise the monster's perks.
	/// </summary>
	public static List<Perk> GetCharacterPerks(CharacterDefinition def)
	{
		List<Perk> perks = new List<Perk>();

		SurvivorDefinition survivor = def as SurvivorDefinition;
		if (survivor != null)
		{
			foreach (SurvivorPerk perk in survivor.Perks)
			{
				perks.Add(perk);
			}
		}
		else
		{
			MonsterDefinition monster = def as MonsterDefinition;
			foreach (MonsterPerk perk in monster.Perks)
			{
				perks.Add(perk);
			}
		}
		return perks;
	}

	/// <summary>
	/// Perks belong to the character and not to the skin, so selectedIndex is ignored.
	/// </summary>
	public override List<Perk> GetSelectedPerks(int selectedIndex)
	{
		return GetCharacterPerks(charDef);
	}

	/// <summary>
	/// Returns an empty string for a DLC-locked or not-yet-unlocked survivor and null for anything
	/// that is not a survivor; otherwise returns a tip text for the stats of the selected clothing.
	/// </summary>
	public override string GetSelectedStatDescription(int selectedIndex)
	{
		ClothingDefinition itemDef = this.items[selectedIndex];

		if (itemDef != null)
		{
			if (itemDef.Team == Teams.Survivors)
			{
				CharacterDefinition charDef = CharacterManager.GetCharacter(itemDef.CharacterId);
				if (PlayerProgressManager.Instance.IsLockedDLC(charDef))
				{
					return string.Empty;
				}
				else if (!PlayerProgressManager.Instance.IsUnlocked(charDef))
				{
					return string.Empty;
				}
				
				SurvivorDefinition survivor = charDef as SurvivorDefinition;
				if ( survivor == null ) return null;

				// One text with tips for high values followed by tips for low values.
				var tips = new System.Text.StringBuilder(5 * 8);
				bool hasTip = false;

				const int minSkinVariationForTip = 5;
				const int maxSkinVariationForTip = 1;

				// Pass 0 collects a tip for every stat valued 5 or more and pass 1 one for every
				// stat valued 1 or less, so all high tips come before all low ones; a stat valued
				// 6 adds "HighStatValueTip_" plus its name.
				for (int i = 0; i < 2; i++)
				{
					// Stat codes 0 to 7 are tried, with the None value skipped.
					for (int s = 0; s < 8; ++s)
					{
						SurvivorStats stat = (SurvivorStats)s;
						if (stat == SurvivorStats.None)
						{
							continue;
						}
						SurvivorStatValues value = survivor.GetStat(stat, itemDef as SurvivorClothingDefinition);
						if (i == 0 && (int)value >= minSkinVariationForTip)
						{
							// A newline goes in only between tips, so the text has no leading or
							// trailing break.
							if (hasTip) tips.AppendLine();
							tips.Append(Localization.Get("HighStatValueTip_" + stat.ToString()));
							hasTip = true;
						}
						else if (i == 1 && (int)value <= maxSkinVariationForTip)
						{
							if (hasTip) tips.AppendLine();
							tips.Append(Localization.Get("LowStatValueTip_" + stat.ToString()));
							hasTip = true;
						}
					}
				}

				return tips.ToString();
			}
		}
		

		return null;
	}

	public override string GetSelectedLocked(int selectedIndex)
	{
		var itemDef = (ClothingDefinition) this.items[selectedIndex];
		if (PlayerProgressManager.Instance.IsLockedDLC(itemDef)) 
		{
			return string.Format(Localization.Get("Unlock_Require_DLC"), Localization.Get("DLC_" + itemDef.RequiredDLC));
		}
		else if (!PlayerProgressManager.Instance.IsUnlocked(itemDef))
		{
			return string.Format(Localization.Get("Unlock_Require_Level"), itemDef.RequiredPlayerLevel);
		}
		return null;
	}

	/// <summary>
	/// Joins a statistics block, shown only after at least one game played with this skin, and a
	/// biography read from the localization key "&lt;CharacterId&gt;Bio"; returns null when neither
	/// is present.
	/// </summary>
	public override string GetSelectedDescription(int selectedIndex)
	{
		var itemDef = (ClothingDefinition) this.items[selectedIndex];
		var description = new System.Text.StringBuilder();

		var clothingStats = GameStats.Instance.GetClothingStats(itemDef.Id);
		if (clothingStats != null && clothingStats.PlayedGames > 0)
		{
			description.Append(IGalleryHandler.GetDescriptionTitle("Statistics"));
			description.AppendLine();
			description.Append(Localization.Get("Stats_GamesPlayed"));
			description.Append(": ");
			// The number sits between a color tag and the closing "[-]" tag, so only the value is
			// colored.
			description.Append("[FFDD22]");
			description.AppendNumber(clothingStats.PlayedGames);
			description.Append("[-]");
			description.AppendLine();

			description.Append(Localization.Get("Stats_Wins"));
			description.Append(": ");
			description.Append("[FFDD22]");
			description.AppendNumber(clothingStats.Wins);
			description.Append("[-]");
			description.AppendLine();

			// Monster skins show survivors caught; survivor skins show clues found.
			if (CharacterManager.GetCharacter(itemDef.CharacterId).IsMonster)
			{
				description.Append(Localization.Get("Stats_SurvivorsCaught"));
				description.Append(": ");
				description.Append("[FFDD22]");
				description.AppendNumber(clothingStats.SurvivorsCaught);
				description.Append("[-]");
			}
			else
			{
				description.Append(Localization.Get("Stats_CluesFound"));
				description.Append(": ");
				description.Append("[FFDD22]");
				description.AppendNumber(clothingStats.CluesFound);
				description.Append("[-]");
			}
			description.AppendLine();
		}

		string charBioId = itemDef.CharacterId + "Bio";
		if (Localization.Exists(charBioId))
		{
			// A blank line separates the biography from the statistics block only when that block
			// was written.
			if (description.Length > 0)
			{
				description.AppendLine();
			}

			description.Append(IGalleryHandler.GetDescriptionTitle("Biography"));
			description.AppendLine();
			description.Append(Localization.Get(charBioId));
		}

		return description.Length > 0 ? description.ToString() : null;
	}

	/// <summary>
	/// Opens the locked-item handling only when the item is not unlocked and is DLC-locked.
	/// </summary>
	public override void OnSelect(int selectedIndex, int selectedVariation)
    {
        var itemDef = this.items[selectedIndex];
        if(!PlayerProgressManager.Instance.IsUnlocked(itemDef) && PlayerProgressManager.Instance.IsLockedDLC(itemDef))
        {
            // selected an item that is not unlocked and that is locked by DLC
            ShowItemLocked(itemDef);
        }
    }

    public override string GetModelRootName()
    {
		return charDef.IsMonster ? "MonsterPreviewPivot" : "SurvivorPreviewPivot";
    }

	public override string GetId()
	{
		return charDef.IsMonster ? "GalleryMonsterSkinHandler" : "GallerySurvivorSkinHandler";
    }

    public override string GetSectionTitle()
    {
		return Localization.Get(charDef.Name);
    }

	/// <summary>
	/// Plays emote 15 of the skin's voice pack for survivor clothing only, and only when the pack
	/// has at least 16 emotes.
	/// </summary>
	protected void PlayQuote(ClothingDefinition cd)
	{
		if (cd.Team == Teams.Survivors)
		{
			ClothingResources clothes = CharacterManager.LoadClothingResources(cd);
			if (clothes != null)
			{
				SurvivorSounds ss = clothes.VoicePack.GetComponent<SurvivorSounds>();
				if (ss != null && ss.Emote.Length >= 16)
				{
					SceneUtils.PlaySound(ss.Emote[15], true);
				}
			}
		}
	}
}
