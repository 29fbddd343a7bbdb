/*
 * Network payload of one finale group byte and an array of key index bytes. Write and Read must
 * keep the same field order, group first and then the array.
 */
using System;

using UnityEngine.Networking;
using UnityEngine;

public class FinaleSpawnSelection
{
    public Byte FinaleGroup;
    public Byte[] KeyIndices;

    public FinaleSpawnSelection() { }

    public FinaleSpawnSelection(Byte finaleGroup, Byte[] finaleIndices)
    {
        this.KeyIndices = finaleIndices;
        this.FinaleGroup = finaleGroup;
    }

    public void Write(NetworkWriter writer)
    {
        writer.Write(FinaleGroup);
        // WriteBytesFull writes a length before the bytes, which is why Read uses ReadBytesAndSize
        // to get the array back.
        writer.WriteBytesFull(KeyIndices);
    }

    public static FinaleSpawnSelection Read(NetworkReader reader)
    {
        FinaleSpawnSelection toReturn = new FinaleSpawnSelection();
        toReturn.FinaleGroup = reader.ReadByte();
        toReturn.KeyIndices = reader.ReadBytesAndSize();

        return toReturn;
    }
}
