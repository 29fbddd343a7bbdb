/*
 * Float value kept between zero and a non-negative maximum, or unbounded below when ClampMin is
 * off, with events raised as it changes. Every write goes through the Value setter, which clamps
 * and then notifies. MaxValue, Progress, Reset and MaxOut all route through that setter, and
 * changing the maximum re-clamps the current value. The class converts implicitly to its current
 * float.
 */
using System;

namespace Lorrevia.Utils {
    public class LimitedFloat : IEquatable<LimitedFloat> {

        /// <summary>
        /// When false, only the upper bound applies and negative values are kept.
        /// </summary>
        public bool ClampMin = true;

        float maxValue;
        float value;

        /// <summary>
        /// MaxValue is set first so the initial value is clamped against the correct bound.
        /// </summary>
        public LimitedFloat( int value, int maxValue ) {
            MaxValue = maxValue;
            Value = value;
        }

        public LimitedFloat( int maxValue ) {
            Value = MaxValue = maxValue;
        }

        public LimitedFloat( float maxValue ) {
            Value = MaxValue = maxValue;
        }

        public float MaxValue {
            get {
                return maxValue;
            }

            // Stores the magnitude, so -50 becomes 50. It then re-clamps the current value through
            // Value, firing that setter's events before OnMaxValueChange.
            set {
                maxValue = Math.Abs( value );
                Value = this.value;

                if ( OnMaxValueChange != null ) {
                    OnMaxValueChange( MaxValue );
                }
            }
        }

        public float Value {
            get {
                return value;
            }

            // Clamps, then raises OnValueChange, OnMaxOut, OnEmpty and OnProgressChange in that
            // order. For example, with a max of 100, setting 150 stores 100 and fires OnMaxOut.
            set {
                var oldValue = this.value;
                if ( ClampMin ) {
                    this.value = GameMath.Clamp( 0, maxValue, value );
                } else {
                    this.value = Math.Min( maxValue, value );
                }
                if ( OnValueChange != null ) {
                    OnValueChange( this.value );
                }
                // OnMaxOut fires on every write that leaves the value at the maximum, not only
                // when the maximum is first reached.
                if ( IsMaxedOut && OnMaxOut != null ) {
                    OnMaxOut( this.value );
                }
                // OnEmpty fires only on the transition from above zero to zero or below.
                if ( this.value <= 0 && oldValue > 0 && OnEmpty != null ) {
                    OnEmpty( this.value );
                }
                if ( OnProgressChange != null ) {
                    OnProgressChange( Progress );
                }
            }
        }

        public float Progress {
            get {
                return value / maxValue;
            }

            set {
                // Scales by the maximum, so 0.25 with a max of 80 sets 20. The result is clamped
                // like any other Value write.
                Value = value * maxValue;
            }
        }

        public bool IsMaxedOut {
            get {
                return value >= maxValue;
            }
        }

        public bool IsEmpty {
            get {
                return value <= 0;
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
        /// Compares current values only; the maximums may differ.
        /// </summary>
        public bool Equals( LimitedFloat other ) {
            return value == other.value;
        }

        public static implicit operator float( LimitedFloat value ) {
            return value.Value;
        }

        public event Action<float> OnMaxValueChange;

        public event Action<float> OnMaxOut;
        
        public event Action<float> OnEmpty;

        public event Action<float> OnProgressChange;
    }
}
