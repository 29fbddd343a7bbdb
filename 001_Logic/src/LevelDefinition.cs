/*
 * Stores a level's spawn layout as serialized asset data and draws random per-match placements
 * from it. GetRandomGoals picks goal groups and item indices. Its selections then feed
 * GetRandomBatteriesAndConsumibles, which keeps battery and consumable spots away from goal items,
 * and GetRandomSpawnGroup, which picks a player group far from the goals. That group index in turn
 * feeds GetRandomMonsterSpawn. Randomness comes through GameMath, and per-level resources are
 * loaded by Id from the Resources folder, either blocking or as a coroutine.
 */
using UnityEngine;
using System.Collections.Generic;
using Lorrevia.Utils;
using Pathfinding;
using System;
using System.Collections;

[CreateAssetMenu(menuName = "Definitions/Level Definition")]
public class LevelDefinition : ScriptableObject {
	/// <summary>
	/// A plain list of positions; Count reads the array length, so a null Spawns array throws when
	/// Count is read.
	/// </summary>
	[Serializable]
	public class SpawnGroup {
		public Vector3[] Spawns;

		public int Count {
			get {
				return Spawns.Length;
			}
		}
	}

	/// <summary>
	/// One candidate site for goals; GoalSpawns is indexed by the integer value of
	/// LandmarkGoalSpawns, so its array order must follow that enum.
	/// </summary>
	[Serializable]
	public class GoalSpawnGroup {
		public bool IsLandmark;
		public SpawnGroup[] GoalSpawns;

		public SpawnGroup GetSpawns(LandmarkGoalSpawns goal) {
			return GoalSpawns[(int) goal];
		}

		/// <summary>
		/// A slot that is null or holds no positions counts as lacking the goal, while an enum
		/// value past the array end still throws.
		/// </summary>
		public bool HasGoal(LandmarkGoalSpawns goal) {
			var group = GoalSpawns[(int) goal];
			return group != null && group.Count > 0;
		}
	}

	[Serializable]
	public class FinaleGroup {
		public Vector3[] Spawns;
		public Vector3 PortalSpawn;

		public int Count {
			get {
				return Spawns.Length;
			}
		}
	}

	[Serializable]
	public class SpawnPoint {
		public Vector3 Point;
		public Quaternion Rotation;

		public SpawnPoint(Vector3 point, Quaternion rotation) {
			Point = point;
			Rotation = rotation;
		}
	}

    public string Id;
	public int SortIndex;
    public Vector3 ReplayCenter;
	public Vector2 ReplaySize;
	public GoalSpawnGroup[] GoalSpawnGroups; //items that spawn randomly
	public SpawnGroup[] PlayerSpawnGroups; //player spawn locations
    public FinaleGroup[] FinaleSpawnGroups;
	public Vector3[] MonsterSpawns; //monster spawns
    public SpawnPoint[] TotemSpawns;
    public SpawnPoint[] BatterySpawns;
    public GameObject PreviewObject;
    public Texture2D PreviewTexture;
    public bool Enabled = true;
    public int BatterySpawnCount = 30;

	/// <summary>
	/// Counted fresh on every read by scanning all groups; GetRandomGoals uses it to cap how many
	/// slots are flagged as landmark.
	/// </summary>
	public int GoalSpawnGroupsOutsideLandmarks {
		get {
			int count = 0;
			for (int i = 0; i < GoalSpawnGroups.Length; i++) {
				if (!GoalSpawnGroups[i].IsLandmark) {
					count++;	
				}
			}
			return count;
		}
	}

	/// <summary>
	/// Builds one selection per slot, each from a different group. Slots 0 to special-1 take the
	/// special goals, the rest are Tape, and the last landmark slots are flagged isLandmark.
	/// Example: totalSpawns 5, special 2, landmark 1 gives two special goals, three Tape goals, and
	/// only slot 4 flagged.
	/// </summary>
	public List<GoalSpawnSelection> GetRandomGoals(int survivorCount, GameModes gameMode) {
        int special;
        int landmark;
        int totalSpawns = GameGlobals.GoalSpawnCount(survivorCount, gameMode, out special, out landmark);

		// Limits the trailing isLandmark slots to the number of groups whose IsLandmark flag is
		// false.
		landmark = Math.Min(landmark, GoalSpawnGroupsOutsideLandmarks);

		List<LandmarkGoals> uniqueGoals = LandmarkGoalsHelper.GetRandomSpecialGoals(special);
        List<GoalSpawnSelection> result = new List<GoalSpawnSelection>(totalSpawns);

        List<byte> usedGroupIndices = new List<byte>();//avoid multiple indices from the same group
		// Positions already chosen during this call; filled for every slot but only checked when a
		// later slot is flagged isLandmark.
		List<Vector3> firstSpawnPerGroup = new List<Vector3>();

        for (int i = 0; i < totalSpawns; i++) {
            LandmarkGoals goal = i < special ? uniqueGoals[i] : LandmarkGoals.Tape;
            bool isLandmark = i >= (totalSpawns - landmark);
            LandmarkGoalSpawns goalSpawn = LandmarkGoalsHelper.GetGoalSpawn(goal);
			//spawn indices with this goal
			List<byte> availableIndices = new List<byte>();
			for (byte j = 0; j < GoalSpawnGroups.Length; j++) {
				if(usedGroupIndices.Contains(j)) continue; //this group was used before
				if (GoalSpawnGroups[j].IsLandmark == isLandmark) continue; //the group's landmark flag matches the selection
				if (GoalSpawnGroups[j].HasGoal(goalSpawn)) { //this group has the spawn for the selected goal
					availableIndices.Add(j);
				}
			}

			// The chosen group is marked used even when the switch below adds nothing for this
			// goal, so no later slot can take it.
			byte indexToUse = GameMath.PickOne(availableIndices);
			GoalSpawnGroup group = GoalSpawnGroups[indexToUse];
            usedGroupIndices.Add(indexToUse);

            int goalItemCount = LandmarkGoalsHelper.GetItemSpawnCount(goal, survivorCount);
            SpawnGroup spawns = group.GetSpawns(goalSpawn);
            int totalItems = spawns.Count;
            // Capped at 255 because the byte loop counters below stop only when j reaches
            // totalItems; at 256 or more, j would wrap from 255 to 0 and the loop would never end.
            totalItems = Math.Min(255, totalItems);
            List<byte> randomIndices = new List<byte>((int)totalItems);

            for (byte j = 0; j < totalItems; j++) { //get random indices, filtering spawns that are too close together
                // For flagged slots, a position within 45 units of any earlier pick is dropped.
                // Example: an earlier tape at (0,0,0) rules out a candidate at (30,0,0) but keeps
                // one at (50,0,0).
                if (isLandmark) {
                    Vector3 pos = spawns.Spawns[j];
                    bool ok = true;
                    foreach (Vector3 groupPos in firstSpawnPerGroup) {
                        float distance = Vector3.Distance(groupPos, pos);
                        if (distance < 45f) {
                            ok = false;
                            break;
                        }
                    }
                    if (!ok) continue;
                }
                randomIndices.Add(j);
            }

            // If distance filtering removed every candidate, all positions are allowed again so
            // that a pick is still possible.
            if (randomIndices.Count == 0) {
                for (byte j = 0; j < totalItems; j++) {
                    randomIndices.Add(j);
                }
            }

            // Each case fixes the layout that GetRandomBatteriesAndConsumibles and
            // GetRandomSpawnGroup read back: single goals use Index, and multi-item goals use
            // Indices.
            switch (goal) {
                case LandmarkGoals.Tape:
                case LandmarkGoals.BreakEgg:
                    byte pickedTapeIndex = GameMath.PickOne(randomIndices);
                    result.Add(new GoalSpawnSelection(goal, indexToUse, pickedTapeIndex));
                    firstSpawnPerGroup.Add(spawns.Spawns[pickedTapeIndex]);
                    break;
                case LandmarkGoals.Books:
                    // randomIndices is handed on after Pick has been applied to it with
                    // goalItemCount, and every position it then holds joins the later distance
                    // checks.
                    GameMath.Pick(randomIndices, goalItemCount);
                    result.Add(new GoalSpawnSelection(goal, indexToUse, randomIndices));
                    foreach (byte ind in randomIndices) firstSpawnPerGroup.Add(spawns.Spawns[ind]);
                    break;
                case LandmarkGoals.CombinationLock:
                    // The lock is chosen from the filtered list, and only its position joins the
                    // distance checks; the buttons come from a separate spawn list without
                    // distance filtering.
                    byte buttonIndex = GameMath.PickOne(randomIndices);
                    firstSpawnPerGroup.Add(spawns.Spawns[buttonIndex]);

                    totalItems = group.GetSpawns(LandmarkGoalSpawns.CombinationLock_Button).Count;
                    totalItems = Math.Min(255, totalItems);
                    randomIndices.Clear();
                    for (byte j = 0; j < totalItems; j++) {
                        randomIndices.Add(j);
                    }
                    // The count is goalItemCount - 1 because the lock takes one of the goal's
                    // items. Inserting the lock at index 0 gives Indices the layout [lock, button,
                    // button, ...] that readers of this selection depend on.
                    GameMath.Pick(randomIndices, goalItemCount - 1);
                    randomIndices.Insert(0, buttonIndex);
                    result.Add(new GoalSpawnSelection(goal, indexToUse, randomIndices));
                    break;
                case LandmarkGoals.Ritual:
                    // Same layout as the lock case: the statue index sits at position 0 and the
                    // Ritual_Item indices follow it.
                    byte statueIndex = GameMath.PickOne(randomIndices);
                    firstSpawnPerGroup.Add(spawns.Spawns[statueIndex]);

                    totalItems = group.GetSpawns(LandmarkGoalSpawns.Ritual_Item).Count;
                    totalItems = Math.Min(255, totalItems);
                    randomIndices.Clear();
                    for (byte j = 0; j < totalItems; j++) {
                        randomIndices.Add(j);
                    }
                    GameMath.Pick(randomIndices, goalItemCount - 1);
                    randomIndices.Insert(0, statueIndex);
                    result.Add(new GoalSpawnSelection(goal, indexToUse, randomIndices));
                    break;
            }
        }

		return result;
	}

    /// <summary>
    /// Lists every position index of the chosen finale group, applies Pick with the count
    /// GameGlobals gives for this survivor count, and stores the resulting indices together with
    /// the group index.
    /// </summary>
    public FinaleSpawnSelection GetRandomFinaleSpawns(byte finaleIndex, int survivorCount) {
        int totalItems = GameGlobals.FinaleSpawnCount(survivorCount);
        FinaleGroup group = FinaleSpawnGroups[finaleIndex];
        List<byte> indices = new List<byte>(group.Count);
        for (int i = 0; i < group.Count; i++) indices.Add((byte)i);
        GameMath.Pick(indices, totalItems);
        FinaleSpawnSelection result = new FinaleSpawnSelection(finaleIndex, indices.ToArray());
        return result;
    }
    
    /// <summary>
    /// In classic modes both outputs are empty lists. Otherwise goal item positions are gathered
    /// and battery points within 4 units of them are excluded. BatterySpawnCount + 19 spaced points
    /// are then picked; the first BatterySpawnCount become batteries and the rest feed consumables
    /// in enum order.
    /// </summary>
    public void GetRandomBatteriesAndConsumibles(List<GoalSpawnSelection> randomGoals, GameModes gameMode, out List<short> batteries, out List<KeyValuePair<short, ConsumibleItems>> consumibles) {
        if(GameModesHelper.IsClassic(gameMode)) {
            batteries = new List<short>();
            consumibles = new List<KeyValuePair<short, ConsumibleItems>>();
            return;
        }

        // Rebuilds the world position of every goal item from the selections, following the
        // layouts written by GetRandomGoals: index 0 points into the goal's own list, and later
        // entries point into the button or ritual item list.
        List<Vector3> goalSpawns = new List<Vector3>();
        foreach (GoalSpawnSelection selection in randomGoals) {
            Vector3[] groupSpawns = GoalSpawnGroups[selection.Group].GetSpawns(LandmarkGoalsHelper.GetGoalSpawn(selection.Goal)).Spawns;
            switch (selection.Goal) {
                    case LandmarkGoals.Books:
                        foreach (byte bookIndex in selection.Indices) {
                            goalSpawns.Add(groupSpawns[bookIndex]);
                        }
                        break;
                    case LandmarkGoals.CombinationLock:
                        Vector3[] buttonSpawns = GoalSpawnGroups[selection.Group].GetSpawns(LandmarkGoalSpawns.CombinationLock_Button).Spawns;
                        goalSpawns.Add(groupSpawns[selection.Indices[0]]);
                        for (int i = 1; i < selection.Indices.Length; i++) {
                            goalSpawns.Add(buttonSpawns[selection.Indices[i]]);
                        }
                        break;
                    case LandmarkGoals.Tape:
                    case LandmarkGoals.BreakEgg:
                        goalSpawns.Add(groupSpawns[selection.Index]);
                        break;
                    case LandmarkGoals.Ritual:
                        Vector3[] itemSpawns = GoalSpawnGroups[selection.Group].GetSpawns(LandmarkGoalSpawns.Ritual_Item).Spawns;
                        goalSpawns.Add(groupSpawns[selection.Indices[0]]);
                        for (int i = 1; i < selection.Indices.Length; i++) {
                            goalSpawns.Add(itemSpawns[selection.Indices[i]]);
                        }
                        break;
                }
        }

        List<short> possibleSpawnGroups = new List<short>(BatterySpawns.Length);
        //find battery spawns too close to goal spawns
        for (short i = 0; i < BatterySpawns.Length; i++) {
            bool ok = true;
            // j holds the count and k walks the goal positions; a single goal item within 4 units
            // rejects the battery point.
            for (int j = goalSpawns.Count, k = 0; k < j; k++) {
                Vector3 goalSpawn = goalSpawns[k];
				if (Vector3.Distance(BatterySpawns[i].Point, goalSpawn) < 4f) {
					ok = false;
					break;
				}
			}
			if (ok) {
				possibleSpawnGroups.Add(i);
			}
		}
		//select battery spawns, filtering out battery spawns that are too close together
		List<short> selectedSpawns = new List<short>();
		// Each pick removes the chosen point and every remaining point within 4 units of it, which
		// spreads the picks out. Enough points must survive this filtering for all
		// BatterySpawnCount + 19 picks; once possibleSpawnGroups is empty, the indexing throws.
		for (int i = 0; i < BatterySpawnCount+19; i++) {
			int index = GameMath.Random.Next(possibleSpawnGroups.Count);
			short spawn = possibleSpawnGroups[index];
			possibleSpawnGroups.RemoveAt(index);
			selectedSpawns.Add(spawn);
			//filter out spawns too close together
			for (int j = 0; j < possibleSpawnGroups.Count; j++) {
				if (Vector3.Distance(BatterySpawns[possibleSpawnGroups[j]].Point, BatterySpawns[spawn].Point) < 4f) {
					possibleSpawnGroups.RemoveAt(j);
					// Step back after RemoveAt so the element that slid into position j is still
					// checked.
					j--;
				}
			}
		}

		// Example with BatterySpawnCount 30: 49 points are picked, entries 0 to 29 become
		// batteries, and entries from 30 onward go to consumables.
		batteries = new List<short>(BatterySpawnCount);
		for (int i = 0; i < BatterySpawnCount; i++) {
			batteries.Add(selectedSpawns[i]);
		}

        consumibles = new List<KeyValuePair<short, ConsumibleItems>>(BatterySpawnCount);
        // sli continues where the batteries stopped; the per-type counts must sum to no more than
        // the 19 extra picks, or selectedSpawns is read past its end.
        int sli = BatterySpawnCount;
        // Walks every enum value from Medkit up to, but not including, Count.
        for (ConsumibleItems type = ConsumibleItems.Medkit; type < ConsumibleItems.Count; type++) {
            int amount = GameGlobals.ConsumibleSpawnCountByType(type);
            for (int i = 0; i < amount; i++) {
                consumibles.Add(new KeyValuePair<short, ConsumibleItems>(selectedSpawns[sli++], type));
            }
        }
	}
    
    /// <summary>
    /// Returns a random player group whose first spawn point is more than 25 units from every
    /// goal's main position; when no group qualifies, any group is picked at random.
    /// </summary>
    public int GetRandomSpawnGroup(List<GoalSpawnSelection> goals) {
        List<Vector3> goalSpawns = new List<Vector3>();
        for (int i = 0; i < goals.Count; i++) {
            GoalSpawnSelection selection = goals[i];

            GoalSpawnGroup group = GoalSpawnGroups[selection.Group];
            LandmarkGoalSpawns spawn = LandmarkGoalsHelper.GetGoalSpawn(selection.Goal);
            // Multi-item goals are measured by their first index, which GetRandomGoals reserves
            // for the main item.
            byte index = LandmarkGoalsHelper.IsMultiItem(selection.Goal) ? selection.Indices[0] : selection.Index;
            goalSpawns.Add(group.GetSpawns(spawn).Spawns[index]);
        }
        List<int> availableSpawns = new List<int>();
        //iterate all player spawns, see if every goal selection is far
        for (int i = 0; i < PlayerSpawnGroups.Length; i++) {
            Vector3 pspawn = PlayerSpawnGroups[i].Spawns[0];
            // With no goals, minDistance stays at float.MaxValue, so every group qualifies.
            float minDistance = float.MaxValue;
            foreach (Vector3 goalSpawn in goalSpawns) {
                minDistance = Mathf.Min(minDistance, Vector3.Distance(goalSpawn, pspawn));
            }
            if (minDistance > 25f) availableSpawns.Add(i);
        }
        if (availableSpawns.Count > 0) return GameMath.PickOne(availableSpawns);
        return GameMath.Random.Next(PlayerSpawnGroups.Length);
    }
	
    /// <summary>
    /// Averages the player group's spawns into a centre, then tries distance bands from 45, 35 and
    /// 25 units up to 60. It returns a random monster spawn from the first band with a candidate.
    /// Example: spawns at 40 and 70 units fail the first band, and the second band takes the one at
    /// 40. If all three bands are empty, any monster spawn is returned.
    /// </summary>
    public int GetRandomMonsterSpawn(int playerSpawnGroupIndex) {
        SpawnGroup playerSpawnGroup = PlayerSpawnGroups[playerSpawnGroupIndex];
        Vector3 playerGroupCenter = Vector3.zero;
        for (int i = 0; i < playerSpawnGroup.Count; i++) {
            playerGroupCenter += playerSpawnGroup.Spawns[i];
        }
        playerGroupCenter /= (float)playerSpawnGroup.Count;
        List<int> possibleSpawns = new List<int>();
        // possibleSpawns is not cleared between passes, which does no harm because a pass repeats
        // only while the list is still empty.
        for (int it = 0; it < 3; it++) {
            float minDistance;
            switch (it) {
                case 0: default:
                    minDistance = 45f;
                    break;
                case 1:
                    minDistance = 35f;
                    break;
                case 2:
                    minDistance = 25f;
                    break;
            }
            for (int i = 0; i < MonsterSpawns.Length; i++) {
                if (GameMath.Between(minDistance, 60f, Vector3.Distance(playerGroupCenter, MonsterSpawns[i]))) {
                    possibleSpawns.Add(i);
                }
            }
            if (possibleSpawns.Count > 0) {
                return GameMath.PickOne(possibleSpawns);
            }
        }
        Debug.Log("Didn't find a suitable monster spawn");
        return GameMath.Random.Next(MonsterSpawns.Length);
    }

    /// <summary>
    /// Returns null rather than throwing when index fails the range check against TotemSpawns.
    /// </summary>
    public SpawnPoint GetTotemSpawn(int index) {
        if (!GameMath.Between(0, TotemSpawns.Length - 1, index)) {
            return null;
        }
        return TotemSpawns[index];
    }

    /// <summary>
    /// Loads synchronously from LevelResources/ plus Id inside Resources, and yields null when no
    /// LevelResources asset exists at that path.
    /// </summary>
    public LevelResources GetResources() {
        LevelResources resources = Resources.Load<LevelResources>("LevelResources/" + this.Id);
        return resources;
    }
    
    /// <summary>
    /// Must run as a coroutine; result.Value is set only after the request finishes, and the as
    /// cast leaves it null when the asset is missing or of another type.
    /// </summary>
    public IEnumerator GetResourcesAsync(Future<LevelResources> result) {
        ResourceRequest rr = Resources.LoadAsync<LevelResources>("LevelResources/" + this.Id);
        yield return rr;
        result.Value = rr.asset as LevelResources;
    }
}
