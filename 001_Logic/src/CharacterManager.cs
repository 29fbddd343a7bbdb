/*
 * Loads flashlight, totem, survivor, monster and clothing definitions from Unity Resources folders
 * into static tables, and picks random items from them. RefreshCollection is run by the static
 * constructor and can be called again; it clears every table before refilling it. Dictionaries
 * keyed by Id hold every loaded asset, while the lists hold only enabled assets, sorted by
 * SortIndex; for characters and clothing, the lists also require the asset to be in season. Random
 * pickers filter a list either by the player's unlock state or by level and DLC through
 * IsItemAvailable, then pass the pool to GameMath.PickOne. The resource loaders build asset paths
 * from a definition's Id.
 */
using Lorrevia.Game;
using Lorrevia.Game.DLC;
using Lorrevia.Utils;
using UnityEngine;
using System;
using System.Collections.Generic;

public static class CharacterManager
{
    public const String CHARACTERS_PATH = @"Characters/Bodies/";
    public const String CLOTHING_PATH = @"Characters/Clothings/";
    public const String CLOTHINGRESOURCES_PATH = @"Characters/ClothingResources/";

    public const String FLASHLIGHTS_PATH = @"Characters/Flashlights/";
    public const String FLASHLIGHTRESOURCES_PATH = @"Characters/FlashlightResources/";

    public const String TOTEMS_PATH = @"Characters/Totems/";
    public const String TOTEMRESOURCES_PATH = @"Characters/TotemResources/";

    public const String PREVIEW_MONSTER_PATH = @"Characters/RandomMonsterPreview";
    public const String PREVIEW_SURVIVOR_PATH = @"Characters/RandomSurvivorPreview";
    public const String PREVIEW_FLASHLIGHT_PATH = @"Characters/RandomFlashlightPreview";
    public const String PREVIEW_TOTEM_PATH = @"Characters/RandomTotemPreview";

    #region Flashlights

    /// <summary>
    /// The list holds only enabled flashlights, in SortIndex order, and is the pool for random
    /// picks. The dictionary holds every loaded flashlight by Id, so GetFlashlight also finds
    /// disabled ones.
    /// </summary>
    private static List<FlashlightDefinition> flashlightsList = new List<FlashlightDefinition>();
    private static Dictionary<String, FlashlightDefinition> flashlights = new Dictionary<String, FlashlightDefinition>();

    public static List<FlashlightDefinition> Flashlights
    {
        // Returns the shared list itself, not a copy, so a caller that changes it also changes
        // what RandomFlashlight picks from.
        get { return flashlightsList; }
    }

    public static FlashlightDefinition GetFlashlight(String id)
    {
        FlashlightDefinition flashlight;
        // TryGetValue leaves the out value at its default, so an unknown id returns null. A null
        // id throws from the dictionary.
        flashlights.TryGetValue(id, out flashlight);
        return flashlight;
    }

    /// <summary>
    /// Get a random flashlight
    /// </summary>
    /// <returns></returns>
    public static FlashlightDefinition RandomFlashlight()
    {
        // The pool starts from the enabled list and keeps only flashlights that
        // PlayerProgressManager reports as unlocked. It can end up empty.
        List<FlashlightDefinition> unlockedFlashlights = new List<FlashlightDefinition>(flashlightsList.Count);
        foreach (FlashlightDefinition pt in flashlightsList)
        {
            if (PlayerProgressManager.Instance.IsUnlocked(pt))
                unlockedFlashlights.Add(pt);
        }

        return GameMath.PickOne(unlockedFlashlights);
    }

    /// <summary>
    /// Get a random flashlight, limited by the player's level
    /// </summary>
    /// <returns></returns>
    public static FlashlightDefinition RandomFlashlight(Int32 playerLevel)
    {
        // Unlike the overload above, this ignores unlock progress and filters by level and DLC
        // ownership instead.
        List<FlashlightDefinition> unlockedFlashlights = new List<FlashlightDefinition>(flashlightsList.Count);
        foreach (FlashlightDefinition pt in flashlightsList)
        {
            if (IsItemAvailable(pt, playerLevel))
                unlockedFlashlights.Add(pt);
        }

        return GameMath.PickOne(unlockedFlashlights);
    }

    /// <summary>
    /// An item is unavailable below its required level or when its DLC is not owned.
    /// </summary>
    public static Boolean IsItemAvailable(ItemDefinition id, Int32 playerLevel)
    {
        // The check is strictly greater-than. An item with RequiredPlayerLevel 5 is rejected at
        // playerLevel 4 and accepted at 5.
        if (id.RequiredPlayerLevel > playerLevel)
            return false;

        // A null or empty RequiredDLC means no DLC is needed. Otherwise ownership is checked for
        // PlayerProgressManager's PlayerIndex, whatever playerLevel is passed.
        if (!String.IsNullOrEmpty(id.RequiredDLC) && !DLCManager.Instance.OwnsDLC(PlayerProgressManager.Instance.PlayerIndex, id.RequiredDLC))
        {
            return false;
        }

        return true;
    }

    #endregion

    #region Totems

    /// <summary>
    /// Same split as the flashlight tables: the list holds enabled totems sorted by SortIndex, and
    /// the dictionary holds every loaded totem by Id.
    /// </summary>
    private static List<TotemDefinition> totemsList = new List<TotemDefinition>();
    private static Dictionary<String, TotemDefinition> totems = new Dictionary<String, TotemDefinition>();

    public static List<TotemDefinition> Totems
    {
        get { return totemsList; }
    }

    public static TotemDefinition GetTotem(String id)
    {
        TotemDefinition totem;
        totems.TryGetValue(id, out totem);
        return totem;
    }

    /// <summary>
    /// Get a random totem
    /// </summary>
    /// <returns></returns>
    public static TotemDefinition RandomTotem()
    {
        List<TotemDefinition> unlockedTotems = new List<TotemDefinition>(totemsList.Count);
        foreach (TotemDefinition pt in totemsList)
        {
            if (PlayerProgressManager.Instance.IsUnlocked(pt))
                unlockedTotems.Add(pt);
        }

        return GameMath.PickOne(unlockedTotems);
    }

    /// <summary>
    /// Get a random totem, limited by the player's level
    /// </summary>
    /// <returns></returns>
    public static TotemDefinition RandomTotem(Int32 playerLevel)
    {
        // Filters by level and DLC through IsItemAvailable rather than by unlock state, mirroring
        // the flashlight overload.
        List<TotemDefinition> totemsPool = new List<TotemDefinition>(totemsList.Count);
        foreach (TotemDefinition pt in totemsList)
        {
            if (IsItemAvailable(pt, playerLevel))
                totemsPool.Add(pt);
        }

        return GameMath.PickOne(totemsPool);
    }

    #endregion

    #region Characters

    /// <summary>
    /// Survivors and monsters each have their own enabled, in-season list. charactersList holds
    /// both kinds, sorted together by SortIndex.
    /// </summary>
    private static List<SurvivorDefinition> survivorsList = new List<SurvivorDefinition>();
    private static List<MonsterDefinition> monstersList = new List<MonsterDefinition>();
    private static List<CharacterDefinition> charactersList = new List<CharacterDefinition>();

    /// <summary>
    /// Enabled, in-season clothing whose owning character exists and is enabled, sorted by
    /// SortIndex.
    /// </summary>
    private static List<SurvivorClothingDefinition> survivorClothingList = new List<SurvivorClothingDefinition>();
    private static List<MonsterClothingDefinition> monsterClothingList = new List<MonsterClothingDefinition>();

    /// <summary>
    /// Every loaded definition of each kind, keyed by Id, including disabled and out-of-season
    /// ones.
    /// </summary>
    private static Dictionary<String, SurvivorDefinition> survivors = new Dictionary<String, SurvivorDefinition>();
    private static Dictionary<String, MonsterDefinition> monsters = new Dictionary<String, MonsterDefinition>();
    private static Dictionary<String, SurvivorClothingDefinition> survivorClothings = new Dictionary<String, SurvivorClothingDefinition>();
    private static Dictionary<String, MonsterClothingDefinition> monsterClothings = new Dictionary<String, MonsterClothingDefinition>();

    /// <summary>
    /// Holds survivor and monster clothing in one table. A clothing Id used by both kinds makes Add
    /// throw during RefreshCollection.
    /// </summary>
    private static Dictionary<String, ClothingDefinition> characterClothings = new Dictionary<String, ClothingDefinition>();

    /// <summary>
    /// Per-character lists of the clothing that also went into the flat clothing lists. A character
    /// with no such clothing has no key here.
    /// </summary>
    private static Dictionary<SurvivorDefinition, List<SurvivorClothingDefinition>> survivorClothing = new Dictionary<SurvivorDefinition, List<SurvivorClothingDefinition>>();
    private static Dictionary<MonsterDefinition, List<MonsterClothingDefinition>> monsterClothing = new Dictionary<MonsterDefinition, List<MonsterClothingDefinition>>();
    private static Dictionary<CharacterDefinition, List<ClothingDefinition>> characterClothing = new Dictionary<CharacterDefinition, List<ClothingDefinition>>();

    public static List<SurvivorDefinition> Survivors
    {
        get { return survivorsList; }
    }

    public static List<MonsterDefinition> Monsters
    {
        get { return monstersList; }
    }

    public static List<CharacterDefinition> Characters
    {
        get { return charactersList; }
    }

    public static List<SurvivorClothingDefinition> SurvivorClothing
    {
        get { return survivorClothingList; }
    }

    public static List<SurvivorClothingDefinition> GetClothingList(SurvivorDefinition def)
    {
        // The indexer throws KeyNotFoundException for a character with no listed clothing, whereas
        // GetRandomClothing returns null in that case.
        return survivorClothing[def];
    }

    public static List<MonsterClothingDefinition> GetClothingList(MonsterDefinition def)
    {
        return monsterClothing[def];
    }

    public static List<ClothingDefinition> GetClothingList(CharacterDefinition def)
    {
        return characterClothing[def];
    }

    public static List<MonsterClothingDefinition> MonsterClothing
    {
        get { return monsterClothingList; }
    }

    public static SurvivorDefinition GetSurvivor(String id)
    {
        SurvivorDefinition survivor;
        survivors.TryGetValue(id, out survivor);
        return survivor;
    }

    public static CharacterDefinition GetCharacter(String id)
    {
        // Survivors are searched first, so an Id that exists among both survivors and monsters
        // resolves to the survivor. Null means neither table has the Id.
        CharacterDefinition def = GetSurvivor(id);

        if (def != null) return def;

        def = GetMonster(id);
        return def;
    }

    public static MonsterDefinition GetMonster(String id)
    {
        MonsterDefinition monster;
        monsters.TryGetValue(id, out monster);
        return monster;
    }

    public static CharacterDefinition GetCharacter(int index, Teams team)
    {
        // index is a position in the team's sorted, enabled, in-season list, so it can point to a
        // different character after a refresh. An out-of-range index throws; a team that matches
        // neither case gives null.
        switch (team)
        {
            case Teams.Monster:
                return monstersList[index];
            case Teams.Survivors:
                return survivorsList[index];
            default:
                return null;
        }
    }

    public static ClothingDefinition GetClothing(String id)
    {
        ClothingDefinition definition;
        characterClothings.TryGetValue(id, out definition);
        return definition;
    }

    public static SurvivorClothingDefinition GetSurvivorClothing(String id)
    {
        SurvivorClothingDefinition definition;
        survivorClothings.TryGetValue(id, out definition);
        return definition;
    }

    public static MonsterClothingDefinition GetMonsterClothing(String id)
    {
        MonsterClothingDefinition definition;
        monsterClothings.TryGetValue(id, out definition);
        return definition;
    }

    public static ClothingDefinition RandomSurvivorClothing()
    {
        List<ClothingDefinition> unlockedClothing = new List<ClothingDefinition>(survivorClothingList.Count);
        foreach (SurvivorClothingDefinition def in survivorClothingList)
        {
            // A clothing is kept only when both it and its owning character, found by CharacterId
            // among survivors and then monsters, are unlocked.
            if (!PlayerProgressManager.Instance.IsUnlocked(def))
                continue;

            CharacterDefinition character = CharacterManager.GetCharacter(def.CharacterId);
            if (!PlayerProgressManager.Instance.IsUnlocked(character))
                continue;
            unlockedClothing.Add(def);
        }

        return GameMath.PickOne(unlockedClothing);
    }

    public static ClothingDefinition RandomSurvivorClothing(Int32 playerLevel)
    {
        List<ClothingDefinition> unlockedClothing = new List<ClothingDefinition>(survivorClothingList.Count);
        foreach (SurvivorClothingDefinition def in survivorClothingList)
        {
            // Same filter as the overload above, but each step uses level and DLC checks instead
            // of unlock state.
            if (!IsItemAvailable(def, playerLevel))
                continue;

            CharacterDefinition character = CharacterManager.GetCharacter(def.CharacterId);
            if (!IsItemAvailable(character, playerLevel))
                continue;

            unlockedClothing.Add(def);
        }

        return GameMath.PickOne(unlockedClothing);
    }

    public static CharacterDefinition GetRandomCharacter(Teams team, List<CharacterDefinition> currentCharacters, Int32 playerLevel)
    {
        // The zero value of Teams selects the survivor pool and every other value selects the
        // monster pool, whereas GetCharacter matches named members.
        if (team == 0)
        {
            List<SurvivorDefinition> unlockedSurvivors = new List<SurvivorDefinition>(survivorsList.Count);
            foreach (SurvivorDefinition st in survivorsList)
            {
                if (!IsItemAvailable(st, playerLevel))
                    continue;

                // Characters already in currentCharacters are skipped, so the pick never repeats a
                // character the caller has already taken.
                if (currentCharacters.Contains(st))
                    continue;
                unlockedSurvivors.Add(st);
            }

            return GameMath.PickOne(unlockedSurvivors);
        }
        else
        {
            List<MonsterDefinition> unlockedMonsters = new List<MonsterDefinition>(monstersList.Count);
            foreach (MonsterDefinition st in monstersList)
            {
                if (!IsItemAvailable(st, playerLevel))
                    continue;

                if (currentCharacters.Contains(st))
                    continue;
                unlockedMonsters.Add(st);
            }

            return GameMath.PickOne(unlockedMonsters);
        }
    }

    public static ClothingDefinition GetRandomClothing(CharacterDefinition character)
    {
        List<ClothingDefinition> definitions;
        // Returns null for a character with no listed clothing, instead of throwing as
        // GetClothingList does.
        if (!characterClothing.TryGetValue(character, out definitions))
            return null;

        List<ClothingDefinition> unlockedClothing = new List<ClothingDefinition>(definitions.Count);
        foreach (ClothingDefinition def in definitions)
        {
            if (!PlayerProgressManager.Instance.IsUnlocked(def))
                continue;
            unlockedClothing.Add(def);
        }

        return GameMath.PickOne(unlockedClothing);
    }

    public static ClothingDefinition GetRandomClothing(CharacterDefinition character, Int32 playerLevel)
    {
        List<ClothingDefinition> definitions;
        if (!characterClothing.TryGetValue(character, out definitions))
            return null;

        List<ClothingDefinition> availableClothing = new List<ClothingDefinition>(definitions.Count);
        foreach (ClothingDefinition def in definitions)
        {
            if (!IsItemAvailable(def, playerLevel))
                continue;

            availableClothing.Add(def);
        }

        return GameMath.PickOne(availableClothing);
    }

    public static ClothingDefinition RandomMonsterClothing()
    {
        // Builds a list of distinct monsters that are unlocked and own at least one unlocked
        // clothing. It then picks a monster first and one of that monster's clothes second,
        // instead of picking from all clothes at once.
        List<CharacterDefinition> monsters = new List<CharacterDefinition>();

        foreach (MonsterClothingDefinition def in monsterClothingList)
        {
            CharacterDefinition cd = CharacterManager.GetCharacter(def.CharacterId);
            if (!PlayerProgressManager.Instance.IsUnlocked(def))
                continue;

            if (!PlayerProgressManager.Instance.IsUnlocked(cd))
                continue;

            if (!monsters.Contains(cd))
                monsters.Add(cd);
        }

        CharacterDefinition character = GameMath.PickOne(monsters);
        // GetRandomClothing filters that monster's clothing by unlock state again, so only
        // unlocked clothing is returned.
        return GetRandomClothing(character);
    }
    public static ClothingDefinition RandomMonsterClothing(Int32 playerLevel)
    {
        List<CharacterDefinition> monsters = new List<CharacterDefinition>();

        foreach (MonsterClothingDefinition def in monsterClothingList)
        {
            CharacterDefinition cd = CharacterManager.GetCharacter(def.CharacterId);
            // Checks the monster before its clothing, the reverse of the overload above. Both must
            // pass for the monster to enter the pool.
            if (!IsItemAvailable(cd, playerLevel))
                continue;

            if (!IsItemAvailable(def, playerLevel))
                continue;

            if (!monsters.Contains(cd))
                monsters.Add(cd);
        }

        CharacterDefinition character = GameMath.PickOne(monsters);
        return GetRandomClothing(character, playerLevel);
    }
    #endregion

    public static ClothingResources LoadClothingResources(ClothingDefinition definition)
    {
        // The path nests clothing by owner. CharacterId A and Id B load
        // Characters/ClothingResources/A/B. Resources.Load returns null when no asset of that type
        // exists there.
        ClothingResources resource = Resources.Load<ClothingResources>(CLOTHINGRESOURCES_PATH + definition.CharacterId + "/" + definition.Id);
        return resource;
    }

    public static void PreloadClothingResources(ClothingDefinition definition)
    {
        // Starts an asynchronous load and drops the returned request, so the caller gets no handle
        // to wait on or check.
        ResourceRequest request = Resources.LoadAsync<ClothingResources>(CLOTHINGRESOURCES_PATH + definition.CharacterId + "/" + definition.Id);
    }

    public static FlashlightResources LoadFlashlightResources(FlashlightDefinition definition)
    {
        // Flashlight resources sit directly under the folder by Id, with no character subfolder.
        FlashlightResources resource = Resources.Load<FlashlightResources>(FLASHLIGHTRESOURCES_PATH + definition.Id);
        return resource;
    }

    public static void PreloadFlashlightResources(FlashlightDefinition definition)
    {
        ResourceRequest request = Resources.LoadAsync<FlashlightResources>(FLASHLIGHTRESOURCES_PATH + definition.Id);
    }


    public static TotemResources LoadTotemResources(TotemDefinition definition)
    {
        TotemResources resource = Resources.Load<TotemResources>(TOTEMRESOURCES_PATH + definition.Id);
        return resource;
    }

    public static void PreloadTotemResources(TotemDefinition definition)
    {
        ResourceRequest request = Resources.LoadAsync<TotemResources>(TOTEMRESOURCES_PATH + definition.Id);
    }

    static CharacterManager()
    {
        // Runs before any member of the class is first used, so the tables are already filled by
        // the time a lookup runs.
        RefreshCollection();
    }

    public static void RefreshCollection()
    {
        // Every table is cleared first, so a repeated call rebuilds the collection instead of
        // appending. A duplicate Id within one dictionary makes Add throw partway through.
        flashlightsList.Clear();
        flashlights.Clear();

        totemsList.Clear();
        totems.Clear();

        survivorsList.Clear();
        monstersList.Clear();
        charactersList.Clear();

        monsters.Clear();
        survivors.Clear();

        survivorClothingList.Clear();
        monsterClothingList.Clear();

        survivorClothing.Clear();
        monsterClothing.Clear();
        survivorClothings.Clear();
        monsterClothings.Clear();
        characterClothing.Clear();
        characterClothings.Clear();

        FlashlightDefinition[] allFlashlights = Resources.LoadAll<FlashlightDefinition>(FLASHLIGHTS_PATH);
        foreach (FlashlightDefinition ft in allFlashlights)
        {
            // Every flashlight is registered by Id. Only enabled ones reach the list, and
            // flashlights have no seasonal check.
            flashlights.Add(ft.Id, ft);

            if (ft.IsEnabled)
                flashlightsList.Add(ft);
        }

        TotemDefinition[] allTotems = Resources.LoadAll<TotemDefinition>(TOTEMS_PATH);
        foreach (TotemDefinition tt in allTotems)
        {
            totems.Add(tt.Id, tt);

            if (tt.IsEnabled)
                totemsList.Add(tt);
        }

        // Survivors and monsters share CHARACTERS_PATH. LoadAll<T> returns only assets of type T,
        // so each pass collects its own kind.
        SurvivorDefinition[] allSurvivors = Resources.LoadAll<SurvivorDefinition>(CHARACTERS_PATH);
        foreach (SurvivorDefinition st in allSurvivors)
        {
            // The survivor is registered before the seasonal and enabled checks, so GetSurvivor
            // still finds out-of-season or disabled survivors.
            survivors.Add(st.Id, st);

            if (st.IsSeasonal && !CheckSeasonalItem(st))
                continue;

            if (st.IsEnabled)
            {
                survivorsList.Add(st);
                charactersList.Add(st);
            }
        }

        MonsterDefinition[] allMonsters = Resources.LoadAll<MonsterDefinition>(CHARACTERS_PATH);
        foreach (MonsterDefinition mt in allMonsters)
        {
            monsters.Add(mt.Id, mt);

            if (mt.IsSeasonal && !CheckSeasonalItem(mt))
                continue;

            if (mt.IsEnabled)
            {
                monstersList.Add(mt);
                charactersList.Add(mt);
            }
        }

        // Clothing is loaded after characters because each clothing looks up its owner through
        // GetSurvivor or GetMonster. Clothing whose owner is missing or disabled stays in the Id
        // tables but stays out of every list.
        SurvivorClothingDefinition[] allSurvivorClothes = Resources.LoadAll<SurvivorClothingDefinition>(CLOTHING_PATH);
        foreach (SurvivorClothingDefinition clothingDefinition in allSurvivorClothes)
        {
            survivorClothings.Add(clothingDefinition.Id, clothingDefinition);
            characterClothings.Add(clothingDefinition.Id, clothingDefinition);

            // Out-of-season clothing is skipped before the owner lookup. The owner's own seasonal
            // state is not checked here.
            if (clothingDefinition.IsSeasonal && !CheckSeasonalItem(clothingDefinition))
                continue;

            SurvivorDefinition st = GetSurvivor(clothingDefinition.CharacterId);
            if (st != null && clothingDefinition.IsEnabled && st.IsEnabled)
            {
                GameMath.AddToList(survivorClothing, st, clothingDefinition);
                survivorClothingList.Add(clothingDefinition);
                GameMath.AddToList(characterClothing, st, clothingDefinition);
            }
        }

        MonsterClothingDefinition[] allMonsterClothes = Resources.LoadAll<MonsterClothingDefinition>(CLOTHING_PATH);
        foreach (MonsterClothingDefinition clothingDefinition in allMonsterClothes)
        {
            monsterClothings.Add(clothingDefinition.Id, clothingDefinition);
            characterClothings.Add(clothingDefinition.Id, clothingDefinition);

            if (clothingDefinition.IsSeasonal && !CheckSeasonalItem(clothingDefinition))
                continue;

            MonsterDefinition mt = GetMonster(clothingDefinition.CharacterId);
            if (mt != null && clothingDefinition.IsEnabled && mt.IsEnabled)
            {
                GameMath.AddToList(monsterClothing, mt, clothingDefinition);
                GameMath.AddToList(characterClothing, mt, clothingDefinition);
                monsterClothingList.Add(clothingDefinition);
            }
        }

        // Sort the lists by their sort index.
        survivorsList.Sort(CompareCharacters);
        monstersList.Sort(CompareCharacters);
        charactersList.Sort(CompareCharacters);

        survivorClothingList.Sort(CompareClothing);
        monsterClothingList.Sort(CompareClothing);
        flashlightsList.Sort(CompareFlashlights);
        totemsList.Sort(CompareTotems);

        // The per-character clothing lists are sorted too, so GetClothingList and the random
        // clothing pickers see them in SortIndex order.
        foreach (KeyValuePair<MonsterDefinition, List<MonsterClothingDefinition>> pair in monsterClothing)
        {
            pair.Value.Sort(CompareClothing);
        }

        foreach (KeyValuePair<SurvivorDefinition, List<SurvivorClothingDefinition>> pair in survivorClothing)
        {
            pair.Value.Sort(CompareClothing);
        }

        foreach (KeyValuePair<CharacterDefinition, List<ClothingDefinition>> pair in characterClothing)
        {
            pair.Value.Sort(CompareClothing);
        }
    }

    /// <summary>
    /// Checks whether the current platform time falls inside the item's start-to-end window. A
    /// window whose end month is before its start month wraps across New Year.
    /// </summary>
    private static Boolean CheckSeasonalItem(ISeasonalItemDefinition item)
    {
        DateTime currentTime = PlatformInterface.Instance.CurrentTime;

        Boolean spanningNewYear = item.SeasonEndMonth < item.SeasonStartMonth;

        Int32 startYear = currentTime.Year;
        Int32 endYear = currentTime.Year + (spanningNewYear ? 1 : 0);

        //Cases like Dec,31st to Jan 6th;
        if (spanningNewYear && currentTime.Month <= item.SeasonEndMonth)
        {
            // Example: the window runs from December 20 to January 6. On a day in January of year
            // Y, month 1 is not after the end month, so the window becomes December 20 of Y-1 to
            // January 6 of Y. In December of Y, the window becomes December 20 of Y to January 6
            // of Y+1.
            startYear--;
            endYear--;
        }

        // Both bounds are midnight on their day. A month or day of zero, or any other invalid
        // date, makes the DateTime constructor throw.
        DateTime startDate = new DateTime(startYear, item.SeasonStartMonth, item.SeasonStartDay, 0, 0, 0);
        DateTime endDate = new DateTime(endYear, item.SeasonEndMonth, item.SeasonEndDay, 0, 0, 0);

        return currentTime >= startDate && currentTime <= endDate;
    }

    private static Int32 CompareFlashlights(FlashlightDefinition cd1, FlashlightDefinition cd2)
    {
        return cd1.SortIndex.CompareTo(cd2.SortIndex);
    }

    /// <summary>
    /// Orders by SortIndex in ascending order. List.Sort is not stable, so definitions with equal
    /// SortIndex can come out in either order.
    /// </summary>
    private static Int32 CompareCharacters(CharacterDefinition cd1, CharacterDefinition cd2)
    {
        return cd1.SortIndex.CompareTo(cd2.SortIndex);
    }

    private static Int32 CompareClothing(ClothingDefinition cd1, ClothingDefinition cd2)
    {
        return cd1.SortIndex.CompareTo(cd2.SortIndex);
    }

    private static Int32 CompareTotems(TotemDefinition cd1, TotemDefinition cd2)
    {
        return cd1.SortIndex.CompareTo(cd2.SortIndex);
    }
}
