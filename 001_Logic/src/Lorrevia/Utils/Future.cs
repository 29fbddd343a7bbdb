// Makers' framework: result holders filled in by coroutines.
namespace Lorrevia.Utils {
    /// <summary>
    /// A value a coroutine hands back: the caller passes it in, waits for the coroutine, then reads
    /// Value.
    /// </summary>
    public class Future<T> {
        public Future( ) {
        }

        public Future( T value ) {
            Value = value;
        }

        public T Value { get; set; }
    }

    /// <summary>
    /// A result and a second value, e.g. an error.
    /// </summary>
    public class Future<T1, T2> {
        public T1 Value { get; set; }

        public T2 Value2 { get; set; }
    }

    public class Future<T1, T2, T3> {
        public T1 Value { get; set; }

        public T2 Value2 { get; set; }

        public T3 Value3 { get; set; }
    }
}
