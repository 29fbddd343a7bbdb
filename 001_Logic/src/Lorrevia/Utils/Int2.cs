// Makers' framework: a pair of ints, such as a screen resolution.
namespace Lorrevia.Utils {
    /// <summary>
    /// Two ints, e.g. a width and a height.
    /// </summary>
    public struct Int2 {
        public readonly int X;
        public readonly int Y;

        public Int2( int x, int y ) {
            X = x;
            Y = y;
        }
    }
}
