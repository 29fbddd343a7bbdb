/*
 * Tags a spawn point with an integer index that other code sets and reads.
 */
using System;
using UnityEngine;

public class TotemSpawn : MonoBehaviour {
	int index;
	public int Index { get { return index; } set { index = value; } }
}
