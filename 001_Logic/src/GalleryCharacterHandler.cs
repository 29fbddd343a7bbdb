/*
 * Supplies gallery content for the characters of one team, drawing on CharacterManager's lists and
 * PlayerProgressManager's unlock and selection data. GetItems returns the team's character list.
 * The GetSelected methods and the other per-item methods index the inherited items list with the
 * index passed in, and return stats, perks, powers, text, lock messages or a preview model built
 * from the saved clothing choice. Saved selections are stored as the hash code of a definition's
 * Id string, under the team name for the character and under "team_id" for clothing. Selecting an
 * unlocked character pushes a skin gallery for that character.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Lorrevia.Utils;

public class GalleryCharacterHandler : GalleryItemHandler<CharacterDefinition>
{
    /// <summary>
    /// Fixed at construction; chooses the character list, the save keys, the preview pivot, the
    /// handler id and the section title.
    /// </summary>
    private Teams team;

    public GalleryCharacterHandler( Teams team )
    {
        this.team = team;
    }

    public Teams Team
    {
        get
        {
            return team;
        }
    }

    /// <summary>
    /// Converts the typed manager lists to CharacterDefinition; any team other than Monster or
    /// Survivors yields null.
    /// </summary>
    protected override List<CharacterDefinition> GetItems()
    {
        switch (team)
        {
        case Teams.Monster:
            return CharacterManager.Monsters.ConvertAll(c => (CharacterDefinition)c);
        case Teams.Survivors:
            return CharacterManager.Survivors.ConvertAll(c => (CharacterDefinition)c);
        default:
            return null;
        }
    }

    /// <summary>
    /// Returns the team's first definition whose Id hash equals the saved value, or null when none
    /// matches.
    /// </summary>
    protected override CharacterDefinition GetDefaultItem()
    {
        int charId = PlayerProgressManager.Instance.GetSelectedItemSkin(Team.ToString());
        if (Team == Teams.Monster)
        {
            foreach (var def in CharacterManager.Monsters)
            {
                if (def.Id.GetHashCode() == charId)
                {
                    return def;
                }
            }
        }
        else
        {
            foreach (var def in CharacterManager.Survivors)
            {
                if (def.Id.GetHashCode() == charId)
                {
                    return def;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// A null definition stores 0; the progress data is saved immediately either way.
    /// </summary>
    protected void SaveDefaultCharacter( CharacterDefinition cd )
    {
        if (cd != null)
        {
            PlayerProgressManager.Instance.SetSelectedItemSkin(Team.ToString(), cd.Id.GetHashCode());
        }
        else
        {
            PlayerProgressManager.Instance.SetSelectedItemSkin(Team.ToString(), 0);
        }
        PlayerProgressManager.Instance.Save();
    }

    /// <summary>
    /// The unlocked result from the base class is returned unchanged; only isRecent is widened, so
    /// a recently unlocked clothing piece also marks the character as recent. The search stops at
    /// the first such piece.
    /// </summary>
    protected override bool CheckUnlocked(CharacterDefinition def, out bool isRecent)
    {
        bool result = base.CheckUnlocked(def, out isRecent);
        if (!isRecent)
        {
            var list = CharacterManager.GetClothingList(def);
            foreach ( var definition in list )
            {
                bool recent;
                if ( PlayerProgressManager.Instance.IsUnlocked(definition, out recent) )
                {
                    if (recent)
                    {
                        isRecent = true;
                        break;
                    }
                }
            }
        }
        return result;
    }

    /// <summary>
    /// Survivors get seven survivor stats; any definition that is not a SurvivorDefinition is read
    /// as a MonsterDefinition.
    /// </summary>
    public override List<IGalleryHandler.CharacterStatData> GetSelectedStats(int selectedIndex)
    {
        var def = items[selectedIndex];
        var result = new List<IGalleryHandler.CharacterStatData>();
        SurvivorDefinition def2 = def as SurvivorDefinition;
        if (def2 != null)
        {
            result.Add(new IGalleryHandler.CharacterStatData("Speed", def2.Speed));
            result.Add(new IGalleryHandler.CharacterStatData("Endurance", def2.Endurance));
            result.Add(new IGalleryHandler.CharacterStatData("Exploration", def2.Exploration));
            result.Add(new IGalleryHandler.CharacterStatData("Flashlight", def2.Flashlight));
            result.Add(new IGalleryHandler.CharacterStatData("Bravery", def2.Bravery));
            result.Add(new IGalleryHandler.CharacterStatData("Stealth", def2.Stealth));
            result.Add(new IGalleryHandler.CharacterStatData("Vitality", def2.Vitality));
        }
        else
        {
            MonsterDefinition def3 = def as MonsterDefinition;
            result.Add(new IGalleryHandler.CharacterStatData("Horror", def3.Horror));
            result.Add(new IGalleryHandler.CharacterStatData("MonsterSpeed", def3.Speed));
            result.Add(new IGalleryHandler.CharacterStatData("Instinct", def3.Instinct));
            result.Add(new IGalleryHandler.CharacterStatData("Resistance", def3.Resistance));
            result.Add(new IGalleryHandler.CharacterStatData("Strength", def3.Strength));
            result.Add(new IGalleryHandler.CharacterStatData("Power", def3.Power));
            result.Add(new IGalleryHandler.CharacterStatData("Totems", def3.Totems));
        }
        return result;
    }

    public override List<Perk> GetSelectedPerks(int selectedIndex)
    {
        var def = items[selectedIndex];
        return GalleryCharacterSkinHandler.GetCharacterPerks(def);
    }

    /// <summary>
    /// Returns null for non-monsters and for monsters with no powers; otherwise returns a new list
    /// in the array's order.
    /// </summary>
    public override List<MonsterPowers> GetSelectedPowers(int selectedIndex)
    {
        var def = items[selectedIndex];
        var def2 = def as MonsterDefinition;
        if (def2 == null)
            return null;

        if(def2.Powers.Length > 0)
        {
            var result = new List<MonsterPowers>();
            foreach (var power in def2.Powers)
                result.Add(power);
            return result;
        }

        return null;
    }

    /// <summary>
    /// Returns an empty string for DLC-locked or level-locked characters, and null for monsters.
    /// </summary>
    public override string GetSelectedStatDescription(int selectedIndex)
    {
        var def = items[selectedIndex];
        if (PlayerProgressManager.Instance.IsLockedDLC(def))
        {
            return string.Empty;
        }

        if (!PlayerProgressManager.Instance.IsUnlocked(def))
        {
            return string.Empty;
        }

        if (def != null && team == Teams.Survivors)
        {
            var survivorDef = def as SurvivorDefinition;
            if (survivorDef == null)
                return null;

            //Show the high level trait(s) of the survivor, then a "however" trait if there is one.
            var sb = new StringBuilder(40);
            bool hasStat = false;
            // Two passes make every high-stat tip come before every low-stat tip, with a newline
            // only between tips. Example: high Speed and low Stealth give the Speed high tip, a
            // newline, then the Stealth low tip.
            for (int j = 0; j < 2; j++)
            {
                for (int i = 0; i < (int)SurvivorStats.Count; i++)
                {
                    SurvivorStats stat1 = (SurvivorStats)i;
                    if (stat1 == SurvivorStats.None)//don't use invalid
                        continue;

                    var stat2 = survivorDef.GetBaseStat(stat1);
                    //Display high stat
                    if (j == 0)
                    {
                        if (stat2 >= SurvivorStatValues.High)
                        {
                            if (hasStat)
                                sb.AppendLine();
                            sb.Append(Localization.Get("HighStatValueTip_" + stat1.ToString()));
                            hasStat = true;
                        }
                    }
                    else //pass two....display low stat
                    {
                        if (stat2 <= SurvivorStatValues.Low)
                        {
                            if (hasStat)
                                sb.AppendLine();
                            sb.Append(Localization.Get("LowStatValueTip_" + stat1.ToString()));
                            hasStat = true;
                        }
                    }
                }
            }
            return sb.ToString();
        }

        return null;
    }

    /// <summary>
    /// The DLC lock is checked first, so a character locked both ways shows the DLC message;
    /// unlocked characters give null.
    /// </summary>
    public override string GetSelectedLocked(int selectedIndex)
    {
        var def = items[selectedIndex];
        if (PlayerProgressManager.Instance.IsLockedDLC(def))
        {
            return string.Format(Localization.Get("Unlock_Require_DLC"), Localization.Get("DLC_" + def.RequiredDLC));
        }
        if (!PlayerProgressManager.Instance.IsUnlocked(def))
        {
            return string.Format(Localization.Get("Unlock_Require_Level"), def.RequiredPlayerLevel);
        }

        return null;
    }

    public override string GetSelectedDescription(int selectedIndex)
    {
        var def = items[selectedIndex];

        var desc = new StringBuilder();

        GameStats.SimpleStats s = GameStats.Instance.GetCharacterStats(def.Id);
        // The statistics block appears only after at least one played game; each value is wrapped
        // in [FFDD22]...[-] color markup.
        if (s != null && s.PlayedGames > 0)
        {
            desc.Append(IGalleryHandler.GetDescriptionTitle("Statistics"));
            desc.AppendLine();

            desc.Append(Localization.Get("Stats_GamesPlayed"));
            desc.Append(": ");
            desc.Append("[FFDD22]");
            desc.AppendNumber(s.PlayedGames);
            desc.Append("[-]");
            desc.AppendLine();

            desc.Append(Localization.Get("Stats_Wins"));
            desc.Append(": ");
            desc.Append("[FFDD22]");
            desc.AppendNumber(s.Wins);
            desc.Append("[-]");
            desc.AppendLine();

            if (def.IsMonster)
            {
                desc.Append(Localization.Get("Stats_SurvivorsCaught"));
                desc.Append(": ");
                desc.Append("[FFDD22]");
                desc.AppendNumber(s.SurvivorsCaught);
                desc.Append("[-]");
            }
            else
            {
                desc.Append(Localization.Get("Stats_CluesFound"));
                desc.Append(": ");
                desc.Append("[FFDD22]");
                desc.AppendNumber(s.CluesFound);
                desc.Append("[-]");
            }
            desc.AppendLine();
        }

        var bio = def.Id + "Bio";
        // The biography is added only when its "<Id>Bio" key exists, with a blank line before it
        // if statistics were written. Null is returned when both sections are empty.
        if (Localization.Exists(bio))
        {
            if(desc.Length > 0)
                desc.AppendLine();

            desc.Append(IGalleryHandler.GetDescriptionTitle("Biography"));
            desc.AppendLine();
            desc.Append(Localization.Get(bio));
        }

        if(desc.Length > 0)
            return desc.ToString();

        return null;
    }

    public override GameObject GetSelectedModel(int selectedIndex, int selectedVariation)
    {
        var def = items[selectedIndex];

        //First try loading the currently selected clothing piece, which
        //could be a dlc that has since ran out, in which case we load the default.
        //At this point, we can't easily tell if a clothing piece is actually unlocked
        //because we haven't loaded the resources with the dlc content yet.
        
        var clothing = CharacterManager.GetClothing(def.Id + "Default");
        // The saved clothing is looked up under "team_id"; if no clothing in the character's list
        // matches its hash, the default clothing stays selected.
        int charClothing = PlayerProgressManager.Instance.GetSelectedItemSkin(Team.ToString() + "_" + def.Id);
        foreach (var definition in CharacterManager.GetClothingList(def))
        {
            if (definition.Id.GetHashCode() == charClothing)
            {
                clothing = definition;
                break;
            }
        }
        
        if (clothing != null)
        {
            var resource = CharacterManager.LoadClothingResources(clothing);
            if (resource != null)
            {
                var copy = GameObject.Instantiate(resource.Prefab);
                copy.transform.localScale = def.Scale;

                // Characters that are locked but not DLC-locked render with the Locked material on
                // every renderer; DLC-locked ones keep their own materials.
                if (!PlayerProgressManager.Instance.IsUnlocked(def) && !PlayerProgressManager.Instance.IsLockedDLC(def))
                {
                    Material locked = Resources.Load<Material>("Materials/Locked");
                    var rs = copy.GetComponentsInChildren<Renderer>();
                    foreach ( var r in rs )
                    {
                        r.sharedMaterial = locked;
                    }
                }

                //Disable look-at weights so the preview model
                //doesn't play its look-at animations
                Animator anim = copy.GetComponentInChildren<Animator>();
                var iks = anim.gameObject.GetComponent<LookAtIK>();
                if (iks != null)
                {
                    iks.LookAtWeights = Vector3.zero;
                }

                return copy;
            }
        }

        return null;
    }

    /// <summary>
    /// Preloads only the default clothing, not the saved clothing choice that GetSelectedModel may
    /// load.
    /// </summary>
    public override void PreloadModel(int selectedIndex)
    {
        var def = items[selectedIndex];
        var clothing = CharacterManager.GetClothing(def.Id + "Default");
        if (clothing != null)
        {
            CharacterManager.PreloadClothingResources(clothing);
        }

    }

    /// <summary>
    /// Unlocked characters open a skin gallery built for that definition; locked ones show the
    /// locked-item message.
    /// </summary>
    public override void OnSelect(int selectedIndex, int selectedVariation)
    {
        var def = items[selectedIndex];
        if (PlayerProgressManager.Instance.IsUnlocked(def))
        {
            PanelManager.Instance.Push(GalleryListMenu.CreateGalleryList(new GalleryCharacterSkinHandler(def)));
        }
        else
        {
            ShowItemLocked(def);
        }
    }

    public override string GetModelRootName()
    {
        return (team == Teams.Survivors) ? "SurvivorPreviewPivot" : "MonsterPreviewPivot";
    }

    public override string GetId()
    {
        return (team == Teams.Survivors) ? "GallerySurvivorHandler" : "GalleryMonsterHandler";
    }

    public override string GetSectionTitle()
    {
        return Localization.Get( (team == Teams.Survivors) ? "Survivors" : "Monsters" );
    }
}
