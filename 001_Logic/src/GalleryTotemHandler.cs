/*
 * Supplies the gallery with the totem list from CharacterManager and answers per-index questions
 * about stats, perks, colour variations, lock text, description and a preview model. The chosen
 * totem is remembered in PlayerProgressManager under the "Totem" key as the hash of its Id, and
 * its skin under "Totem_" plus that Id. GetDefaultItem and GetDefaultSkinVariation read back what
 * SaveDefaultTotem writes. Stats, perks and the preview material treat a totem as visible when it
 * is unlocked or only DLC-locked, and hide details for totems locked any other way.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

public class GalleryTotemHandler : GalleryItemHandler<TotemDefinition>
{
    public GalleryTotemHandler() : base()
    {
    }

    protected override List<TotemDefinition> GetItems()
    {
        return CharacterManager.Totems;
    }

    protected override TotemDefinition GetDefaultItem()
    {
        // The stored value is an Id hash rather than a list index, so the loop compares each
        // totem's hash against it. When no totem's hash matches, the result is null.
        int totemId = PlayerProgressManager.Instance.GetSelectedItemSkin("Totem");
        foreach (var totem in CharacterManager.Totems)
        {
            if (totem.Id.GetHashCode() == totemId)
            {
                return totem;
            }
        }
        return null;
    }

    public override int GetDefaultSkinVariation(int selectedIndex)
    {
        // An index past the list gives skin 0 rather than throwing.
        if (items.Count <= selectedIndex)
        {
            return 0;
        }

        // The per-totem key holds the skin that SaveDefaultTotem wrote for this totem.
        int selectedSkin = PlayerProgressManager.Instance.GetSelectedItemSkin("Totem_" + items[selectedIndex].Id);
        return selectedSkin;
    }

    /// <summary>
    /// Writes both keys and then saves. With a null totem, only "Totem" is reset to 0 and no
    /// per-totem skin is written.
    /// </summary>
    protected void SaveDefaultTotem(TotemDefinition td, int skin)
    {
        if (td == null)
        {
            skin = 0;
        }

        if (td != null)
        {
            PlayerProgressManager.Instance.SetSelectedItemSkin("Totem", td.Id.GetHashCode());
            PlayerProgressManager.Instance.SetSelectedItemSkin("Totem_" + td.Id, skin);
        }
        else
        {
            PlayerProgressManager.Instance.SetSelectedItemSkin("Totem", 0);
        }

        // Save runs on both branches, so the null case is persisted too.
        PlayerProgressManager.Instance.Save();
    }

    public override List<CharacterStatData> GetSelectedStats(int selectedIndex)
    {
        TotemDefinition ch = items[selectedIndex];
        if (ch == null) return null;
        // Returns null, which hides the stats, for a totem that is neither unlocked nor
        // DLC-locked. DLC-locked totems therefore still show their stats.
        if (!PlayerProgressManager.Instance.IsUnlocked(ch) && !PlayerProgressManager.Instance.IsLockedDLC(ch)) return null;

        List<CharacterStatData> stats = new List<CharacterStatData>();
        // A null third argument cannot convert to SurvivorStatValues, so the single-value
        // constructor is chosen and IsModified is false.
        stats.Add(new CharacterStatData("Horror", ch.Horror, null));
        stats.Add(new CharacterStatData("Range", ch.Range, null));
        return stats;
    }

    public override List<Perk> GetSelectedPerks(int selectedIndex)
    {
        var item = items[selectedIndex];
        return GetTotemPerks(item);
    }

    public static List<Perk> GetTotemPerks(TotemDefinition def)
    {
        // Uses the same visibility rule as GetSelectedStats. A visible totem with no perks yields
        // an empty list rather than null.
        if (!PlayerProgressManager.Instance.IsUnlocked(def) && !PlayerProgressManager.Instance.IsLockedDLC(def)) return null;
        var result = new List<Perk>();
        if (def.Perks != null && def.Perks.Length > 0)
        {
            // Each entry is cast to TotemPerk while being copied into a new list, so callers can
            // change the result without altering def.Perks.
            foreach (TotemPerk perk in def.Perks)
            {
                result.Add(perk);
            }
        }

        return result;
    }

    public override bool EnableSkinVariationButton
    {
        get
        {
            return true;
        }
    }

    public override int GetSelectedSkinVariations(int selectedIndex)
    {
        TotemDefinition def = items[selectedIndex];
        if(def != null)
        {
            // This is the number of colour variations. GetSelectedModel uses the chosen variation
            // as an index into the loaded resources' ColorVariations.
            return def.ColorVariations;
        }
        return 1;
    }

    public override string GetModelRootName()
    {
        return "TotemPreviewPivot";
    }

    public override void PreloadModel(int selectedIndex)
    {
        CharacterManager.PreloadTotemResources(items[selectedIndex]);
    }

    public override GameObject GetSelectedModel(int selectedIndex, int selectedVariation)
    {
        var def = items[selectedIndex];
        if(def != null)
        {
            TotemResources resources = CharacterManager.LoadTotemResources(def);
            if (resources == null)
            {
                return null;
            }

            // Instantiate gives the copy a "(Clone)" suffix, and resetting the name restores the
            // prefab's own name.
            var result = (GameObject)Object.Instantiate(resources.Prefab);
            result.name = resources.Prefab.name;
            Totem totem = result.GetComponent<Totem>();
            // The material is read before the lock check, so selectedVariation must be within
            // ColorVariations even when the totem is locked.
            Material selectedMaterial = resources.ColorVariations[selectedVariation];
            if (!PlayerProgressManager.Instance.IsUnlocked(def) && !PlayerProgressManager.Instance.IsLockedDLC(def))
            {
                // Show locked skin
                Material lockedMaterial = Resources.Load<Material>("Materials/Locked");
                totem.SetSkin(lockedMaterial);
            }
            else
            {
                totem.SetSkin(selectedMaterial);
            }

            // Passing true includes inactive children. Every object that holds an AudioSource is
            // then deactivated, which keeps the preview silent.
            AudioSource[] audioSources = result.GetComponentsInChildren<AudioSource>(true);
            foreach (var audioSource in audioSources)
            {
                audioSource.gameObject.SetActive(false);
            }

            return result;
        }

        return null;
    }

    public override string GetSelectedLocked(int selectedIndex)
    {
        TotemDefinition def = items[selectedIndex];
        if (PlayerProgressManager.Instance.IsLockedDLC(def))
        {
            // The DLC lock is checked first, so a totem that is both DLC-locked and above the
            // player's level shows only the DLC message.
            return string.Format(Localization.Get("Unlock_Require_DLC"), Localization.Get("DLC_" + def.RequiredDLC));
        }
        else if (!PlayerProgressManager.Instance.IsUnlocked(def))
        {
            return string.Format(Localization.Get("Unlock_Require_Level"), def.RequiredPlayerLevel);
        }

        return base.GetSelectedLocked(selectedIndex);
    }

    public override string GetSelectedDescription(int selectedIndex)
    {
        TotemDefinition def = items[selectedIndex];
        var builder = new StringBuilder();
        // The bio is looked up under the Id plus "Bio". When that key is missing the method
        // returns null; when it exists, the text follows the "LevelDescription" title from
        // GetDescriptionTitle.
        string key = def.Id + "Bio";
        if (Localization.Exists(key))
        {
            if (builder.Length > 0)
            {
                builder.AppendLine();
            }
            builder.Append(GetDescriptionTitle("LevelDescription"));
            builder.AppendLine();
            builder.Append(Localization.Get(key));
        }

        if (builder.Length > 0)
        {
            return builder.ToString();
        }

        return null;
    }

    public override void OnSelect(int selectedIndex, int selectedVariation)
    {
        TotemDefinition def = items[selectedIndex];
        // The locked prompt appears only for a totem that is not unlocked and is DLC-locked. Any
        // other selection does nothing here.
        if (!PlayerProgressManager.Instance.IsUnlocked(def) && PlayerProgressManager.Instance.IsLockedDLC(def))
        {
            ShowItemLocked(def);
        }
    }

    public override string GetSectionTitle()
    {
        return Localization.Get("Totems");
    }

    public override string GetId()
    {
        return "GalleryTotemHandler";
    }
}
