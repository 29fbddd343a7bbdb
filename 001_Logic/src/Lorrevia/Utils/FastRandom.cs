// Makers' framework: a small seeded random generator whose sequence follows from its seed alone.
using System;
using System.Collections.Generic;

namespace Lorrevia.Utils {
    /// <summary>
    /// SplitMix64 generator. The same seed gives the same sequence on every machine, so a seed sent
    /// over the network reproduces the same choices everywhere.
    /// </summary>
    public class FastRandom {
        ulong state;

        public FastRandom()
            : this( DateTime.Now.Ticks ) {
        }

        public FastRandom( int seed )
            : this( (long)seed ) {
        }

        public FastRandom( long seed ) {
            state = (ulong)seed;
        }

        /// <summary>
        /// The generator state; a new FastRandom built from it continues with the same sequence.
        /// </summary>
        public long CurrentSeed {
            get { return (long)state; }
        }

        /// <summary>
        /// Advances the sequence by the given number of steps, stirring small seeds.
        /// </summary>
        public void Randomize( int steps ) {
            for ( int i = 0; i < steps; i++ ) {
                NextULong( );
            }
        }

        ulong NextULong( ) {
            state += 0x9E3779B97F4A7C15UL;
            ulong z = state;
            z = ( z ^ ( z >> 30 ) ) * 0xBF58476D1CE4E5B9UL;
            z = ( z ^ ( z >> 27 ) ) * 0x94D049BB133111EBUL;
            return z ^ ( z >> 31 );
        }

        /// <summary>
        /// From 0 to max, max excluded; 0 when max is 0 or less.
        /// </summary>
        public int Next( int max ) {
            if ( max <= 0 ) {
                return 0;
            }
            return (int)( NextULong( ) % (ulong)max );
        }

        /// <summary>
        /// From min to max, max excluded; min when the range is empty.
        /// </summary>
        public int Next( int min, int max ) {
            return min + Next( max - min );
        }

        /// <summary>
        /// From 0 to 1, 1 excluded.
        /// </summary>
        public float NextFloat( ) {
            return ( NextULong( ) >> 40 ) * ( 1f / ( 1 << 24 ) );
        }

        public float NextFloat( float max ) {
            return NextFloat( ) * max;
        }

        public float NextFloat( float min, float max ) {
            return min + NextFloat( ) * ( max - min );
        }

        public bool NextBool( ) {
            return ( NextULong( ) & 1UL ) != 0;
        }

        /// <summary>
        /// A random element, or the default value of an empty or null list.
        /// </summary>
        public T PickOne<T>( IList<T> list ) {
            if ( list == null || list.Count == 0 ) {
                return default( T );
            }
            return list[Next( list.Count )];
        }

        public void Shuffle<T>( IList<T> list ) {
            for ( int i = list.Count - 1; i > 0; i-- ) {
                int j = Next( i + 1 );
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }

        /// <summary>
        /// Trims the list in place to count distinct elements chosen at random, in random order.
        /// A count over the list size keeps every element.
        /// </summary>
        public void Pick<T>( List<T> list, int count ) {
            count = Math.Max( 0, Math.Min( count, list.Count ) );
            for ( int i = 0; i < count; i++ ) {
                int j = i + Next( list.Count - i );
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
            list.RemoveRange( count, list.Count - count );
        }

        /// <summary>
        /// Adds count distinct elements of source, chosen at random, to result; source is left as
        /// it is.
        /// </summary>
        public void Pick<T>( List<T> source, int count, List<T> result ) {
            List<T> copy = new List<T>( source );
            Pick( copy, count );
            result.AddRange( copy );
        }
    }
}
