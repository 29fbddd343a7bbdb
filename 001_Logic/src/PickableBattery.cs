/*
 * Pickable item that stores two indices, set through Init: a byte battery index and a short level
 * battery index, both exposed as read-only properties.
 */
using UnityEngine;

public class PickableBattery : PickableItem
{
    private byte batteryIndex;
    private short levelBatteryIndex;

    public byte BatteryIndex { get { return batteryIndex; } }
    public short LevelBatteryIndex { get { return levelBatteryIndex; } }

    public void Init(byte batteryIndex, short levelBatteryIndex)
    {
        this.batteryIndex = batteryIndex;
        this.levelBatteryIndex = levelBatteryIndex;
    }

    void Start () {
	
	}
}
