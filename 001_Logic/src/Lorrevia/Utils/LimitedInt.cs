// Makers' framework: an int kept between zero and a maximum.
namespace Lorrevia.Utils {
    /// <summary>
    /// An int kept within zero and a maximum, such as a number of lives.
    /// </summary>
    public class LimitedInt {
        int maxValue;
        int value;

        /// <summary>
        /// Starts full at the given maximum.
        /// </summary>
        public LimitedInt( int maxValue ) {
            Value = MaxValue = maxValue;
        }

        /// <summary>
        /// A negative maximum counts as zero; the current value is clamped again.
        /// </summary>
        public int MaxValue {
            get { return maxValue; }
            set {
                maxValue = value < 0 ? 0 : value;
                Value = this.value;
            }
        }

        public int Value {
            get { return value; }
            set { this.value = GameMath.Clamp( 0, maxValue, value ); }
        }

        /// <summary>
        /// Value over MaxValue, 0 when the maximum is 0.
        /// </summary>
        public float Progress {
            get { return maxValue == 0 ? 0f : (float)value / maxValue; }
        }

        public bool IsMaxedOut {
            get { return value >= maxValue; }
        }

        public void MaxOut( ) {
            Value = maxValue;
        }
    }
}
