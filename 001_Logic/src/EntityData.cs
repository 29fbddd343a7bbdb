/*
 * Holds an entity's team and controller, declares the movement, look and definition flags
 * subclasses supply, and tracks timed buffs on BuffedFloat properties. AddTemporaryBuff applies a
 * buff and records or refreshes its expiry. Update drops buffs whose time has passed, so
 * subclasses that override it must still call base.
 */
using Lorrevia.Logic.Buffs;
using System.Collections.Generic;
using UnityEngine;

public abstract class EntityData
{
    private Teams team = Teams.Survivors;
    private EntityController controller = null;

	public abstract bool CanMove { get; }

	public abstract bool FreeLook { get; }

    public abstract CharacterDefinition Definition { get; }

    List<TemporaryBuff> tempBuffs = new List<TemporaryBuff>();

	protected EntityData(Teams team, EntityController controller)
	{
		this.team = team;
        this.controller = controller;
	}

    public Teams Team
    {
        get { return team; }
    }

    public bool IsSurvivor
    {
        get { return team == Teams.Survivors; }
    }

    public bool IsMonster
    {
        get { return team == Teams.Monster; }
    }

    public EntityController Controller
    {
        get { return controller; }
    }

    public virtual void Init()
    {
        // nothing to do
    }

    public void AddTemporaryBuff(BuffedFloat property, BuffFloat buff, float duration)
    {
        // The buff is attached to the property at most once, so repeated calls only extend its
        // life instead of stacking it.
        if (!property.HasBuff(buff))
        {
            property.AddBuff(buff);
        }

        bool added = false;

        for (int i = 0; i < tempBuffs.Count; i++)
        {
            // Buff already exists, just refresh its end time
            if ((object)tempBuffs[i].Buff == (object)buff && (object)tempBuffs[i].Property == (object)property)
            {
                // TemporaryBuff is a struct, so the list slot is overwritten with a new value. The
                // duration restarts from now rather than adding to what remains.
                tempBuffs[i] = new TemporaryBuff(property, buff, Time.time + duration);
                added = true;
                break;
            }
        }

        if (!added)
        {
            tempBuffs.Add(new TemporaryBuff(property, buff, Time.time + duration));
        }
    }

    struct TemporaryBuff
    {
        public BuffedFloat Property;
        public BuffFloat Buff;
        public float EndTime;

        public TemporaryBuff(BuffedFloat property, BuffFloat buff, float endTime)
        {
            Property = property;
            Buff = buff;
            EndTime = endTime;
        }
    }

    void updateTempBuffs()
    {
        float t = Time.time;

        for (int i = 0; i < tempBuffs.Count; i++)
        {
            TemporaryBuff b = tempBuffs[i];

            // A duration of 5 added at time 10 gives an EndTime of 15, and the buff is removed on
            // the first update once time passes 15.
            if (t > b.EndTime)
            {
                b.Property.RemoveBuff(b.Buff);
                // Decrementing i makes the loop revisit this index, which now holds the element
                // that followed the removed one.
                tempBuffs.RemoveAt(i--);
            }
        }
    }

    public virtual void Update()
    {
        updateTempBuffs();
    }

    public virtual void OnDestroy()
    {
        // nothing to do
    }
}
