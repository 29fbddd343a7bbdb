/*
 * Describes where one goal spawns (a spawn group plus either one item index or, for multi-item
 * goals, an index array) and serializes it for the network. Write sends group and goal as bytes,
 * then either a length-prefixed Indices array or the single Index, chosen by
 * LandmarkGoalsHelper.IsMultiItem. Read decodes fields in that same order, so the two methods must
 * change together.
 */
using UnityEngine;
using UnityEngine.Networking;
using System.Collections.Generic;
public class GoalSpawnSelection {

    public byte Group;
    public LandmarkGoals Goal;
    public byte Index;
    /// <summary>
    /// Multiple indices are only used in multi-item goals
    /// </summary>
    public byte[] Indices;

    public GoalSpawnSelection() { }

    public GoalSpawnSelection(LandmarkGoals goal, byte tapeGroup, byte tapeIndex) {
        this.Goal = goal;
        this.Index = tapeIndex;
        this.Group = tapeGroup;
    }

    public GoalSpawnSelection(LandmarkGoals goal, byte tapeGroup, List<byte> indices) {
        this.Goal = goal;
        // ToArray copies the list, so later changes to the caller's list do not reach this
        // selection.
        this.Indices = indices.ToArray();
        this.Group = tapeGroup;
    }

    public void Write(NetworkWriter writer) {
        writer.Write(Group);
        writer.Write((byte)Goal);

        if(LandmarkGoalsHelper.IsMultiItem(Goal)) {
            writer.WriteBytesFull(Indices);
        } else {
            writer.Write(Index);
        }
    }

    public static GoalSpawnSelection Read(NetworkReader reader) {
        GoalSpawnSelection s = new GoalSpawnSelection();
        s.Group = reader.ReadByte();
        s.Goal = (LandmarkGoals)reader.ReadByte();
        if(LandmarkGoalsHelper.IsMultiItem(s.Goal)) {
            s.Indices = reader.ReadBytesAndSize();
        } else {
            s.Index = reader.ReadByte();
        }

        return s;
    }
}
