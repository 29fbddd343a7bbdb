/*
 * Keeps a process-wide catalogue of enabled LevelDefinition assets loaded from Levels/ in
 * Resources, filled by the static constructor on first use. RefreshCollection clears and rebuilds
 * the sorted list and the Id lookup in place, so references taken from Levels stay current.
 * GetLevel returns null for unknown ids.
 */
using UnityEngine;
using System.Collections.Generic;
using Lorrevia.Utils;

public static class LevelDefinitionManager {
    public const string LEVELS_PATH = "Levels/";
    public const string RANDOM_DEFINITION_PATH = LEVELS_PATH + "Random";

    private static List<LevelDefinition> levelList = new List<LevelDefinition>();
	private static Dictionary<string, LevelDefinition> levels = new Dictionary<string, LevelDefinition>();
    

	static LevelDefinitionManager() {
        RefreshCollection();
	}

    public static List<LevelDefinition> Levels {
        get {
            return levelList;
        }
    }

    public static LevelDefinition RandomLevel {
        get {
            return GameMath.PickOne(levelList);
        }
    }
    
    public static LevelDefinition GetLevel(string id) {
        LevelDefinition ld;
        levels.TryGetValue(id, out ld);
        return ld;
    }

    public static void RefreshCollection() {
        levelList.Clear();
        levels.Clear();
        var definitions = Resources.LoadAll<LevelDefinition>(LEVELS_PATH);
        foreach (var ld in definitions) {
            if (!ld.Enabled) continue;
            // Dictionary.Add throws on a repeated Id, so two enabled definitions sharing an Id
            // abort the refresh partway.
            levels.Add(ld.Id, ld);
            levelList.Add(ld);
        }
        // List.Sort is not stable, so levels with equal SortIndex may come out in any order.
        levelList.Sort(CompareLevels);
    }

    private static int CompareLevels(LevelDefinition ld1, LevelDefinition ld2) {
        return ld1.SortIndex.CompareTo(ld2.SortIndex);
    }
}
