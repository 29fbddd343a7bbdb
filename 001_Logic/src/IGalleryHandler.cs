/*
 * Base contract for a gallery screen. The gallery asks a handler to create its buttons, then
 * queries it per selected index for a model, texts, stats, perks, powers and skin counts, and
 * reports the player's choices through OnSelect and OnBack. The virtual defaults return null, 1 or
 * 0, or do nothing, so a subclass overrides only what it shows. Subclasses set lockInteractions
 * while a choice awaits a callback, and defaultIndex holds the entry to preselect.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// This class handles and manages all the "common" tasks that are needed to operate the game's main and lobby galleries
/// </summary>
public abstract class IGalleryHandler
{
    /// <summary>
    /// Stores the player stats for the currently selected item during the gallery!
    /// </summary>
    public struct CharacterStatData
    {
        public string Name;
        public SurvivorStatValues BaseValue;
        public SurvivorStatValues NewValue;
        /// <summary>
        /// This optional stat identifier is null unless a caller passes one to either constructor.
        /// </summary>
        public SurvivorStats? Stat;
        public bool AddHalf;
        public bool IsModified;

        /// <summary>
        /// Used for a changed stat. With isHalf, a new value of 3 leaves the base unchanged and
        /// each step away from 3 adds or removes half a step. For example, base 4 and new 4 give
        /// diff 4.5, NewValue 4 and AddHalf true. Base 2 and new 1 give diff 1, NewValue 1 and
        /// AddHalf false. FloorToInt rounds negatives down, so base 0 and new 0 give -1.5, NewValue
        /// -2 and AddHalf true.
        /// </summary>
        public CharacterStatData(string name, SurvivorStatValues baseValue, SurvivorStatValues newValue, bool isHalf = false, SurvivorStats? stat = null)
        {
            Name = name;
            Stat = stat;
            BaseValue = baseValue;
            IsModified = true;
            if (!isHalf)
            {
                NewValue = newValue;
                AddHalf = false;
            }
            else
            {
                float diff = ((int)baseValue + ((int)newValue - 3) * 0.5f);
                NewValue = (SurvivorStatValues)Mathf.FloorToInt(diff);
                AddHalf = Mathf.Abs(diff - ((int)NewValue)) > 0.25f;
            }
        }


        /// <summary>
        /// Used for an unchanged stat: both values are equal and IsModified is false.
        /// </summary>
        public CharacterStatData(string name, SurvivorStatValues value, SurvivorStats? stat = null)
        {
            Name = name;
            Stat = stat;
            BaseValue = value;
            NewValue = value;
            AddHalf = false;
            IsModified = false;
        }

    }

    /// <summary>
    /// Subclasses set this while a selection waits on its callback; other code reads it through
    /// LockInteractions.
    /// </summary>
    protected bool lockInteractions = false;
    protected int defaultIndex;

    public abstract void CreateButtons(Transform parent, GameObject buttonPrefab);
    public abstract GameObject GetSelectedModel(int selectedIndex, int selectedVariation);

    protected IGalleryHandler()
    {
    }

    public bool LockInteractions { get { return lockInteractions; } }

    /// <summary>
    /// CreateRandomButton sets this to 1.
    /// </summary>
    public int GetDefaultIndex()
    {
        return defaultIndex;
    }

    public virtual void PreloadModel(int selectedIndex)
    {
    }

    public virtual string GetSelectedDescription(int selectedIndex)
    {
        return null;
    }

    public virtual string GetSelectedLocked(int selectedIndex)
    {
        return null;
    }

    public virtual string GetSelectedStatDescription(int selectedIndex)
    {
        return null;
    }

    public virtual void Destroyed()
    {
    }

    /// <summary>
    /// When this function returns null- no stats information will be visible in "new galleyr" versions
    /// </summary>
    /// <param name="selectedIndex"></param>
    public virtual List<CharacterStatData> GetSelectedStats(int selectedIndex)
    {
        return null;
    }
    public virtual List<Perk> GetSelectedPerks(int selectedIndex)
    {
        return null;
    }

    public virtual List<MonsterPowers> GetSelectedPowers(int selectedIndex)
    {
        return null;
    }

    public virtual int GetSelectedSkinVariations(int selectedIndex)
    {
        return 1;
    }

    public virtual int GetDefaultSkinVariation(int selectedIndex)
    {
        return 0;
    }


    public virtual void OnSelect(int selectedIndex, int selectedVariation)
    {
    }

    public virtual void OnBack()
    {
        // The default back action pops the top panel. Some lobby handlers override OnBack to
        // switch panels instead.
        PanelManager.Instance.Pop(true);
    }

    public static string GetDescriptionTitle(string titleText)
    {
        // Wraps the upper-cased localized title in a hex colour tag and its closing "[-]" tag for
        // label text.
        return "[FFDD22]" + Localization.Get(titleText).ToUpper() + "[-]";
    }

    public virtual string GetId()
    {
        return "IGalleryHandler";
    }

    public virtual string GetSectionTitle()
    {
        return "Gallery";
    }

    public virtual bool EnableBackButton
    {
        get
        {
            return true;
        }
    }

    public virtual bool EnableSkinVariationButton
    {
        get
        {
            return false;
        }
    }

    public virtual string GetModelRootName()
    {
        return "CharacterPreviewPivot";
    }

    protected void CreateRandomButton(Transform parent, GameObject buttonPrefab)
    {
        // Adds the extra Random entry used by the lobby galleries and appends ":0|Random" to the
        // prefab name. Lobby subclasses call this before adding their own buttons, treat index 0
        // as this entry and subtract 1 from every other index. A defaultIndex of 1 points past
        // this entry.
        var button = Object.Instantiate(buttonPrefab);
        button.name = buttonPrefab.name + ":0|Random";

        UILabel label = button.GetComponentInChildren<UILabel>();
        label.text = Localization.Get("Random");

        button.transform.parent = parent;
        defaultIndex = 1;
    }
}
