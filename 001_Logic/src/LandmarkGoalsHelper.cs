/*
 * Helpers for landmark goals: random selection of special goals, per-goal item spawn counts, spawn
 * type mapping, and which goals use several items.
 */
using System;
using System.Collections.Generic;
using Lorrevia.Utils;

public static class LandmarkGoalsHelper
{
    /// <summary>
    /// Builds a pool of the five goals starting at Books. Whole copies of the pool go in while
    /// count exceeds five, and GameMath.Pick takes the remainder with result as target before
    /// shuffling. Example: a count of 7 adds all five, leaving 2 for Pick; a count of 5 goes
    /// straight to Pick.
    /// </summary>
    public static List<LandmarkGoals> GetRandomSpecialGoals(int count)
    {
        var result = new List<LandmarkGoals>(count);

        var goalPool = new List<LandmarkGoals>(5);
        for (var goal = LandmarkGoals.Books; (int)goal < 5; goal++)
        {
            goalPool.Add(goal);
        }

        while (count > goalPool.Count)
        {
            result.AddRange(goalPool);

            count -= goalPool.Count;
        }

        GameMath.Pick(goalPool, count, result);

        GameMath.Shuffle(result);

        return result;
    }

    public static int GetItemSpawnCount(LandmarkGoals goal, int survivorCount)
    {
        switch (goal)
        {
            default:
            case LandmarkGoals.Tape: return 1;
            case LandmarkGoals.Books: return GameGlobals.Goals_BookSpawnCount(survivorCount);
            case LandmarkGoals.BreakEgg: return 1;
            // Combination locks always use four items regardless of survivor count.
            case LandmarkGoals.CombinationLock: return 4;
            // Ritual uses one item more than its survivor-scaled item count.
            case LandmarkGoals.Ritual: return 1 + GameGlobals.Goals_RitualItemsSpawnCount(survivorCount);
        }
    }

    public static LandmarkGoalSpawns GetGoalSpawn(LandmarkGoals goal)
    {
        switch (goal)
        {
            case LandmarkGoals.Books: return LandmarkGoalSpawns.Books;
            case LandmarkGoals.BreakEgg: return LandmarkGoalSpawns.BreakEgg;
            case LandmarkGoals.CombinationLock: return LandmarkGoalSpawns.CombinationLock_Lock;
            case LandmarkGoals.Ritual: return LandmarkGoalSpawns.Ritual_Portal;
            case LandmarkGoals.Tape:
            default: return LandmarkGoalSpawns.Tape;
        }
    }

    /// <summary>
    /// Matches the goals whose spawn count can exceed one; BreakEgg, like Tape, falls to false.
    /// </summary>
    public static bool IsMultiItem(LandmarkGoals goal)
    {
        switch (goal)
        {
            case LandmarkGoals.Books:
            case LandmarkGoals.CombinationLock:
            case LandmarkGoals.Ritual:
                return true;

            case LandmarkGoals.Tape:
            default:
                return false;
        }
    }
}
