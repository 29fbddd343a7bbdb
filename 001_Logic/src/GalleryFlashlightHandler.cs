/*
 * Provides the gallery entries for flashlights, each of which may have several color variations.
 * The chosen flashlight is remembered in player progress as the hash of its Id under "Flashlight",
 * and its color variation under "Flashlight_" plus the Id. Stats can be shown on their own against
 * a standard baseline, or combined with a survivor and that survivor's clothing, where battery and
 * range are offset by the survivor's flashlight stat. The preview is the flashlight prefab with
 * the chosen color material, or the locked material, and it is wrapped in a parent object when the
 * prefab has a preview pivot child.
 */
using UnityEngine;
using System.Collections.Generic;
using Lorrevia.Utils;

public class GalleryFlashlightHandler : GalleryItemHandler<FlashlightDefinition>
{
    public GalleryFlashlightHandler() : base()
	{
	}

    protected override List<FlashlightDefinition> GetItems()
    {
		return CharacterManager.Flashlights;
    }

    /// <summary>
    /// Returns the first flashlight whose Id hash equals the stored value, or null when none
    /// matches.
    /// </summary>
    protected override FlashlightDefinition GetDefaultItem()
    {
		int index = PlayerProgressManager.Instance.GetSelectedItemSkin("Flashlight");
		foreach (FlashlightDefinition fd in CharacterManager.Flashlights)
        {
            if (fd.Id.GetHashCode() == index)
            {
				return fd;
            }
        }
		return null;
    }

	/// <summary>
	/// Returns the stored color variation for the flashlight at selectedIndex, or 0 when the index
	/// is past the end of items.
	/// </summary>
	public override int GetDefaultSkinVariation(int selectedIndex)
	{
		if (items.Count <= selectedIndex) return 0;

		int skinIndex = PlayerProgressManager.Instance.GetSelectedItemSkin("Flashlight_" + items[selectedIndex].Id);
		return skinIndex;
	}

	public override bool EnableSkinVariationButton
	{
		get
		{
			return true;
		}
	}

	/// <summary>
	/// A null entry still reports one variation, so the variation selector always has at least one
	/// choice.
	/// </summary>
	public override int GetSelectedSkinVariations(int selectedIndex)
	{
		var fd = this.items[selectedIndex];
		if (fd != null)
		{
			return fd.ColorVariations;
		}
		return 1;
	}

	/// <summary>
	/// For a flashlight both the Id hash and the chosen variation are stored; for null only the
	/// "Flashlight" key is reset to 0. Progress is then written to storage.
	/// </summary>
	protected void SaveDefaultFlashlight(FlashlightDefinition fd, int skin)
	{
		if (fd == null)
		{
			skin = 0;
		}
		if (fd != null)
		{
			PlayerProgressManager.Instance.SetSelectedItemSkin("Flashlight", fd.Id.GetHashCode());
			PlayerProgressManager.Instance.SetSelectedItemSkin("Flashlight_" + fd.Id, skin);
		}
		else
		{
			PlayerProgressManager.Instance.SetSelectedItemSkin("Flashlight", 0);
		}
		PlayerProgressManager.Instance.Save();
	}

    /// <summary>
    /// Compares each stat against Standard as the baseline: Bravery and Vitality have no flashlight
    /// value, and Battery, Range and Clarity are listed as single values.
    /// </summary>
    public override List<IGalleryHandler.CharacterStatData> GetSelectedStats(int selectedIndex)
    {
		FlashlightDefinition fl = this.items[selectedIndex];
		if (fl == null)
        {
			return null;
        }

		List<IGalleryHandler.CharacterStatData> stats = new List<IGalleryHandler.CharacterStatData>();
		stats.Add(new IGalleryHandler.CharacterStatData("Speed", SurvivorStatValues.Standard, fl.Speed, true, SurvivorStats.Speed));
		stats.Add(new IGalleryHandler.CharacterStatData("Endurance", SurvivorStatValues.Standard, fl.Endurance, true, SurvivorStats.Endurance));
		stats.Add(new IGalleryHandler.CharacterStatData("Exploration", SurvivorStatValues.Standard, fl.Exploration, true, SurvivorStats.Exploration));
		stats.Add(new IGalleryHandler.CharacterStatData("Bravery", SurvivorStatValues.Standard, SurvivorStats.Bravery));
		stats.Add(new IGalleryHandler.CharacterStatData("Stealth", SurvivorStatValues.Standard, fl.Stealth, true, SurvivorStats.Stealth));
		stats.Add(new IGalleryHandler.CharacterStatData("Vitality", SurvivorStatValues.Standard, SurvivorStats.Vitality));

		stats.Add(new IGalleryHandler.CharacterStatData("Battery", fl.Battery));
        stats.Add(new IGalleryHandler.CharacterStatData("Range", fl.Range));
        stats.Add(new IGalleryHandler.CharacterStatData("Clarity", fl.Clarity));

        return stats;
    }

	/// <summary>
	/// Like the other overload, but the baseline of each stat is the survivor's value with the
	/// given clothing and the new value is the flashlight's, with battery and range shifted by the
	/// survivor's flashlight stat.
	/// </summary>
	protected List<IGalleryHandler.CharacterStatData> GetSelectedStats(int selectedIndex, SurvivorDefinition survivor, SurvivorClothingDefinition clothing)
	{
		var fd = this.items[selectedIndex];
		if (fd == null)
		{
			return null;
		}

		var stats = new List<IGalleryHandler.CharacterStatData>();

		stats.Add(GetStatValue(SurvivorStats.Speed, fd, survivor, clothing));
		stats.Add(GetStatValue(SurvivorStats.Endurance, fd, survivor, clothing));
		stats.Add(GetStatValue(SurvivorStats.Exploration, fd, survivor, clothing));
		stats.Add(GetStatValue(SurvivorStats.Bravery, fd, survivor, clothing));
		stats.Add(GetStatValue(SurvivorStats.Stealth, fd, survivor, clothing));
		stats.Add(GetStatValue(SurvivorStats.Vitality, fd, survivor, clothing));

		var flashlightStat = survivor.GetStat(SurvivorStats.Flashlight, clothing);
		stats.Add(GetFlashlightStatValue("Battery", fd.Battery, flashlightStat));
		stats.Add(GetFlashlightStatValue("Range", fd.Range, flashlightStat));

        stats.Add(new IGalleryHandler.CharacterStatData("Clarity", fd.Clarity));

		return stats;
	}

	/// <summary>
	/// Returns an empty string for a flashlight that is DLC-locked or not yet unlocked and null for
	/// a null entry; otherwise it builds high-value tips in a first pass and low-value tips in a
	/// second, using the combined stats.
	/// </summary>
	protected string GetStatTips(int selectedIndex, SurvivorDefinition survivor, SurvivorClothingDefinition clothing)
	{
		var itemDef = this.items[selectedIndex];

		if (itemDef != null)
		{
			if (PlayerProgressManager.Instance.IsLockedDLC(itemDef))
			{
				return string.Empty;
			}
			else if (!PlayerProgressManager.Instance.IsUnlocked(itemDef))
			{
				return string.Empty;
			}

			// One text with tips for high values followed by tips for low values.
			var tips = new System.Text.StringBuilder(5 * 8);
			bool hasTip = false;

			const int minSkinVariationForTip = 5;
			const int maxSkinVariationForTip = 1;

			var itemStat = survivor.GetStat(SurvivorStats.Flashlight, clothing);
			for (int i = 0; i < 2; i++)
			{
				// Codes 0 to 9 are tried: the Flashlight and None codes are skipped, code 8 stands
				// for battery under the name "Flashlight", and code 9 stands for range.
				for (int s = 0; s < 10; ++s)
				{
					SurvivorStats stat = (SurvivorStats)s;
					if (stat == SurvivorStats.Flashlight)
					{
						continue;
					}
					else if (stat == SurvivorStats.None)
					{
						continue;
					}

					IGalleryHandler.CharacterStatData statValue;
					if (s == 8)
					{
						statValue = GetFlashlightStatValue("Flashlight", itemDef.Battery, itemStat);
					}
					else if (s == 9)
					{
						statValue = GetFlashlightStatValue("Range", itemDef.Range, itemStat);
					}
					else
					{
						statValue = GetStatValue(stat, itemDef, survivor, clothing);
					}

					// The tip key comes from the entry's Name, so battery tips use
					// "HighStatValueTip_Flashlight" and range tips use "HighStatValueTip_Range".
					if (i == 0 && (int)statValue.NewValue >= minSkinVariationForTip)
					{
						if (hasTip) tips.AppendLine();
						tips.Append(Localization.Get("HighStatValueTip_" + statValue.Name));
						hasTip = true;
					}
					else if (i == 1 && (int)statValue.NewValue <= maxSkinVariationForTip)
					{
						if (hasTip) tips.AppendLine();
						tips.Append(Localization.Get("LowStatValueTip_" + statValue.Name));
						hasTip = true;
					}
				}
			}

			return tips.ToString();
		}

		return null;
	}

	private IGalleryHandler.CharacterStatData GetStatValue(SurvivorStats stat, FlashlightDefinition def, SurvivorDefinition survivor, SurvivorClothingDefinition clothing)
    {
		return new IGalleryHandler.CharacterStatData(stat.ToString(), survivor.GetStat(stat, clothing), def.GetStat(stat), true, stat);
    }

	/// <summary>
	/// Adds the flashlight value to the survivor's value and subtracts 3; for example, 5 and 2 give
	/// 4. The survivor's value is kept as the base so the difference can be shown.
	/// </summary>
	public static IGalleryHandler.CharacterStatData GetFlashlightStatValue(string stat, SurvivorStatValues flashlightStat, SurvivorStatValues survivorStat)
	{
		var modifier = (SurvivorStatValues)((int)flashlightStat + (int)survivorStat - 3);
		return new IGalleryHandler.CharacterStatData(stat.ToString(), survivorStat, modifier);
	}

	public override string GetModelRootName()
    {
		return "FlashlightPreviewPivot";
    }

    public override void PreloadModel(int selectedIndex)
    {
        CharacterManager.PreloadFlashlightResources(items[selectedIndex]);
    }

	/// <summary>
	/// Returns null for a null entry or when the resources do not load; selectedVariation indexes
	/// the resource's color materials directly.
	/// </summary>
	public override GameObject GetSelectedModel(int selectedIndex, int selectedVariation)
	{
		FlashlightDefinition fl = this.items[selectedIndex];
		if (fl != null)
		{

			FlashlightResources flashlightRes = CharacterManager.LoadFlashlightResources(fl);
			if (flashlightRes == null)
            {
                return null;
            }

			var go = GameObject.Instantiate(flashlightRes.Prefab);
			go.name = flashlightRes.Prefab.name;

			Material mat = flashlightRes.ColorVariations[selectedVariation];
			FlashlightScript fs = go.GetComponent<FlashlightScript>();

			// Only flashlights that are locked for a reason other than DLC get the locked material
			// instead of the chosen color.
			if (!PlayerProgressManager.Instance.IsUnlocked(fl) && !PlayerProgressManager.Instance.IsLockedDLC(fl))
			{
				Material lockedMat = Resources.Load<Material>("Materials/Locked");
				fs.SetSkin(lockedMat);
			}
			else
			{
				fs.SetSkin(mat);
			}

			if (fs != null)
			{
				// Physics is removed so the preview stays where it is placed.
				fs.RemovePhysics();
			}

			go = CheckPreviewPivot(go);

			return go;
		}

		return null;
	}

	/// <summary>
	/// When the prefab has a "PreviewPivot" child, puts the flashlight under a new empty object
	/// with the same name and gives it the pivot's local position, rotation and scale, then returns
	/// that wrapper; otherwise returns the flashlight unchanged.
	/// </summary>
	protected GameObject CheckPreviewPivot(GameObject flashlight)
	{
		var previewPivot = flashlight.GetChild("PreviewPivot",false,false);
		if(previewPivot != null)
		{
			var child = new GameObject();
			child.name = flashlight.name;
			flashlight.transform.parent = child.transform;
			flashlight.transform.localPosition = previewPivot.transform.localPosition;
			flashlight.transform.localRotation = previewPivot.transform.localRotation;
			flashlight.transform.localScale = previewPivot.transform.localScale;
			flashlight = child;
		}
		return flashlight;
	}

    public override string GetSelectedLocked(int selectedIndex)
    {
		var item = this.items[selectedIndex];
        if (PlayerProgressManager.Instance.IsLockedDLC(item))
        {
            return string.Format(Localization.Get("Unlock_Require_DLC"), Localization.Get("DLC_" + item.RequiredDLC));
        }
        else if (!PlayerProgressManager.Instance.IsUnlocked(item))
        {
		    return string.Format(Localization.Get("Unlock_Require_Level"), item.RequiredPlayerLevel);
        }
        return null;
    }

    /// <summary>
    /// Joins a statistics block, shown only after at least one game played with this flashlight,
    /// and the text of the "&lt;Id&gt;Bio" localization key; returns null when both are missing.
    /// </summary>
    public override string GetSelectedDescription(int selectedIndex)
    {
		var itemDef = this.items[selectedIndex];
		var description = new System.Text.StringBuilder();

		var flashlightStats = GameStats.Instance.GetFlashlightStats(itemDef.Id);
		if (flashlightStats != null && flashlightStats.PlayedGames > 0)
		{
			description.Append(IGalleryHandler.GetDescriptionTitle("Statistics"));
			description.AppendLine();
			description.Append(Localization.Get("Stats_GamesPlayed"));
			description.Append(": ");
			description.Append("[FFDD22]");
			description.AppendNumber(flashlightStats.PlayedGames);
			description.Append("[-]");
			description.AppendLine();

			description.Append(Localization.Get("Stats_Wins"));
			description.Append(": ");
			description.Append("[FFDD22]");
			description.AppendNumber(flashlightStats.Wins);
			description.Append("[-]");
			description.AppendLine();

			description.Append(Localization.Get("Stats_CluesFound"));
			description.Append(": ");
			description.Append("[FFDD22]");
			description.AppendNumber(flashlightStats.CluesFound);
			description.Append("[-]");
			description.AppendLine();
		}

		string flashBioId = itemDef.Id + "Bio";
		if (Localization.Exists(flashBioId))
		{
			if (description.Length > 0)
			{
				description.AppendLine();
			}

			description.Append(IGalleryHandler.GetDescriptionTitle("LevelDescription"));
			description.AppendLine();
			description.Append(Localization.Get(flashBioId));
		}

		return description.Length > 0 ? description.ToString() : null;
	}

	/// <summary>
	/// Opens the locked-item handling only when the flashlight is not unlocked and is DLC-locked.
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

    public override string GetSectionTitle()
    {
		return Localization.Get("Flashlights");
    }

    public override string GetId()
	{
		return "GalleryFlashlightHandler";
	}
}
