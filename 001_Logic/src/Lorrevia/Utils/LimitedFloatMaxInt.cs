/*
 * Same bounded value as LimitedFloat but with an integer maximum, plus RemainingValue and a
 * Progress that always stays between 0 and 1. Writes go through the Value setter, which clamps and
 * notifies. The maximum setter notifies first and then re-clamps the value. Event behavior differs
 * from LimitedFloat: OnEmpty fires on every write at or below zero, and OnProgressChange comes
 * before OnMaxOut and OnEmpty.
 */
using System;
using UnityEngine;

namespace Lorrevia.Utils {
    /// <summary>
    /// Class used to reduce boilerplate normal HP/MP
    /// </summary>
    public class LimitedFloatMaxInt : IEquatable<LimitedFloatMaxInt> {

        public bool ClampMin = true;

        int maxValue;
        float value;

        /// <summary>
        /// Writes the raw field first and lets the MaxValue setter clamp it, so (150, 100) ends at
        /// 100.
        /// </summary>
        public LimitedFloatMaxInt( int value, int maxValue ) {
            this.value = value;
            MaxValue = maxValue;
        }

        public LimitedFloatMaxInt( int maxValue ) {
            value = maxValue;
            MaxValue = maxValue;
        }

        public int MaxValue {
            get {
                return maxValue;
            }

            set {
                // A negative maximum is stored as its magnitude. OnMaxValueChange fires before the
                // current value is re-clamped.
                maxValue = Math.Abs( value );
                if ( OnMaxValueChange != null ) {
                    OnMaxValueChange( maxValue );
                }
                Value = this.value;
            }
        }

        /// <summary>
        /// Distance left to the maximum, so 30 of 100 leaves 70.
        /// </summary>
        public float RemainingValue { get { return MaxValue - Value; } }

        public float Value {
            get {
                return value;
            }

            set {
                if ( ClampMin ) {
                    this.value = GameMath.Clamp( 0, maxValue, value );
                } else {
                    this.value = Math.Min( maxValue, value );
                }

                if ( OnValueChange != null ) {
                    OnValueChange( this.value );
                }
                if ( OnProgressChange != null ) {
                    OnProgressChange( Progress );
                }

                if ( IsMaxedOut && OnMaxOut != null ) {
                    OnMaxOut( this.value );
                }
                // Unlike in LimitedFloat, this fires on every write that leaves the value at or
                // below zero, not just when it first gets there.
                if ( this.value <= 0 && OnEmpty != null ) {
                    OnEmpty( this.value );
                }
            }
        }

        public float Progress {
            get {
                // A zero maximum reports 0 instead of dividing by zero.
                if ( maxValue <= 0 ) {
                    return 0;
                }
                // Clamping here keeps progress within 0 to 1 even when ClampMin is off and the
                // value is negative.
                return GameMath.Clamp( 0, maxValue, value ) / maxValue;
            }

            set {
                // The input is clamped to 0..1 first, so 1.5 sets the value to the maximum.
                Value = maxValue * Mathf.Clamp01( value );
            }
        }

        public bool IsEmpty {
            get {
                return value <= 0;
            }
        }

        public bool IsMaxedOut {
            get {
                return value >= maxValue;
            }
        }

        public void Reset() {
            Value = 0;
        }

        public void MaxOut() {
            Value = MaxValue;
        }

        public event Action<float> OnValueChange;

        /// <summary>
        /// Compares current values only.
        /// </summary>
        public bool Equals( LimitedFloatMaxInt other ) {
            return value == other.value;
        }

        public static implicit operator float( LimitedFloatMaxInt value ) {
            return value.Value;
        }

        public event Action<float> OnMaxValueChange;
        
        public event Action<float> OnMaxOut;
        
        public event Action<float> OnEmpty;
        
        public event Action<float> OnProgressChange;
    }
}
