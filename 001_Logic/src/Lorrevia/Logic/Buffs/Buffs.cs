/****************************************************************************
*** Buff system:
*** Two types of buffs: Multiplicative & Additive
*** Two methods per each type: Mul & Inc
*** Buffs can only be add and removed, a reference to the buff must be
*** kept to remove it
***
*** All variables have a read-only modifier (Value)
*** and it holds the Total + every buff added.
***
*** NOTE:
*** - BaseValue for direct stat changes.
****************************************************************************/

using System;
using System.Collections.Generic;

namespace Lorrevia.Logic.Buffs
{
	public class BuffFloat
	{
		private BuffTypes buffType;
		private float value;

		public BuffFloat(BuffTypes buffType, float value)
		{
			this.buffType = buffType;
			this.value = value;
		}

		public BuffTypes BuffType
		{
			get { return buffType; }
			set { buffType = value; }
		}

		public float Value
		{
			get { return value; }
			set { this.value = value; }
		}
	}

	/// <summary>
	/// Float with a base value and a list of buffs applied in order of their type's integer value;
	/// Value is cached and rebuilt on every change.
	/// </summary>
	public class BuffedFloat
	{
		private float value;
		private float finalValue;

		private List<BuffFloat> buffs = new List<BuffFloat>(4);

		public BuffedFloat(float value)
		{
			this.value = value;

			// init Value
			UpdateFinalValue();
		}

		public float BaseValue
		{
			get { return value; }
		}

		public float Value
		{
			get { return finalValue; }
		}

		public void IncValue(float value)
		{
			this.value += value;

			//update Value
			UpdateFinalValue();
		}

		public void MulValue(float value)
		{
			this.value *= value;

			//update Value
			UpdateFinalValue();
		}

		public void SetValue(float value)
		{
			this.value = value;

			//update Value
			UpdateFinalValue();
		}

		public void AddBuff(BuffFloat buff)
		{
			buffs.Add(buff);

			//sort the list by buff type
			buffs.Sort(CompareBuffs);

			//update Value
			UpdateFinalValue();
		}

		public bool HasBuff(BuffFloat buff)
		{
			return buffs.Contains(buff);
		}

		public void RemoveBuff(BuffFloat buff)
		{
			// Removing uses reference equality, so the same BuffFloat instance that was added must
			// be passed.
			buffs.Remove(buff);

			//update Value
			UpdateFinalValue();
		}

		//compares 2 buffs based on their modifiers
		private int CompareBuffs(BuffFloat bf1, BuffFloat bf2)
		{
			return ((int)bf1.BuffType).CompareTo((int)bf2.BuffType);
		}

		//updates the Value of the variable, the sum/mul of all the buffs + base value
		public void UpdateFinalValue()
		{
			finalValue = value;

			int i = 0, c = buffs.Count;
			for (; i < c; ++i)
			{
				BuffFloat thisBuff = buffs[i];

				// A SetValue buff overwrites everything accumulated so far, including the base value
				// and earlier buffs.
				if (thisBuff.BuffType == BuffTypes.SetValue)
					finalValue = thisBuff.Value;
				else if (thisBuff.BuffType == BuffTypes.Additive)
					finalValue += thisBuff.Value;
				else if (thisBuff.BuffType == BuffTypes.Multiplicative)
					finalValue *= thisBuff.Value;
			}
		}

		public bool Equals(BuffedFloat other)
		{
			return Value == other.Value;
		}

		public static implicit operator float(BuffedFloat value)
		{
			return value.Value;
		}
	}
}
