/*
 * Pickable consumable item that records, through Init, its short index, its ConsumibleItems type
 * and whether it is an initial item. Each is exposed as a read-only property, and its Start does
 * nothing.
 */
using UnityEngine;

public class PickableConsumible : PickableItem
{
    private short consumibleIndex;
    private ConsumibleItems itemType;
    private bool isInitial;

    public short ConsumibleIndex { get { return consumibleIndex; } }
    public ConsumibleItems ConsumibleType { get { return itemType; } }
    public bool IsInitial { get { return isInitial; } }

    public void Init(short consumibleIndex, ConsumibleItems itemType, bool isInitial)
    {
        this.consumibleIndex = consumibleIndex;
        this.itemType = itemType;
        this.isInitial = isInitial;
    }

    void Start () {
	
	}
}
