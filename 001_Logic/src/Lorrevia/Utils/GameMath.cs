// Makers' framework: math, random and number helpers, many usable as extension methods.
using System;
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

namespace Lorrevia.Utils {
    /// <summary>
    /// Static helpers; the first parameter of the list, vector and number helpers is `this`, so they
    /// are also called as extension methods. Angles are in radians, measured from +X toward +Y
    /// (+Z for vectors flattened with _XZ).
    /// </summary>
    public static class GameMath {
        static readonly FastRandom random = new FastRandom( );

        /// <summary>
        /// The shared generator of the game.
        /// </summary>
        public static FastRandom Random {
            get { return random; }
        }

        /// <summary>
        /// True when value lies within min and max, both included.
        /// </summary>
        public static bool Between( int min, int max, int value ) {
            return value >= min && value <= max;
        }

        public static bool Between( float min, float max, float value ) {
            return value >= min && value <= max;
        }

        public static int Clamp( int min, int max, int value ) {
            return value < min ? min : ( value > max ? max : value );
        }

        public static float Clamp( float min, float max, float value ) {
            return value < min ? min : ( value > max ? max : value );
        }

        /// <summary>
        /// Clamps each component on its own.
        /// </summary>
        public static Vector2 Clamp( Vector2 min, Vector2 max, Vector2 value ) {
            return new Vector2( Clamp( min.x, max.x, value.x ), Clamp( min.y, max.y, value.y ) );
        }

        /// <summary>
        /// The vector flattened on the ground plane: (x, z).
        /// </summary>
        public static Vector2 _XZ( this Vector3 v ) {
            return new Vector2( v.x, v.z );
        }

        public static Vector3 VectorAbs( Vector3 v ) {
            return new Vector3( Math.Abs( v.x ), Math.Abs( v.y ), Math.Abs( v.z ) );
        }

        /// <summary>
        /// The vector with the same direction and the given length; zero stays zero.
        /// </summary>
        public static Vector3 VectorSetLength( Vector3 v, float length ) {
            return v.normalized * length;
        }

        /// <summary>
        /// Angle of the vector in radians, from -PI to PI.
        /// </summary>
        public static float VectorAngle( Vector2 v ) {
            return (float)Math.Atan2( v.y, v.x );
        }

        public static Vector2 VectorFromAngle( float angle, float length ) {
            return new Vector2( (float)Math.Cos( angle ) * length, (float)Math.Sin( angle ) * length );
        }

        /// <summary>
        /// From 0 to 2 PI.
        /// </summary>
        public static float RandomAngle( ) {
            return random.NextFloat( (float)( Math.PI * 2 ) );
        }

        public static T PickOne<T>( this IList<T> list ) {
            return random.PickOne( list );
        }

        public static void Shuffle<T>( this IList<T> list ) {
            random.Shuffle( list );
        }

        /// <summary>
        /// See FastRandom.Pick: trims the list in place to count random elements.
        /// </summary>
        public static void Pick<T>( List<T> list, int count ) {
            random.Pick( list, count );
        }

        public static void Pick<T>( List<T> source, int count, List<T> result ) {
            random.Pick( source, count, result );
        }

        /// <summary>
        /// Picks one value with a chance proportional to its weight (the key); weights of zero or
        /// less are never picked unless all are.
        /// </summary>
        public static T RandomSelect<T>( List<KeyValuePair<float, T>> weighted ) {
            if ( weighted == null || weighted.Count == 0 ) {
                return default( T );
            }

            float total = 0;
            foreach ( var pair in weighted ) {
                total += Math.Max( 0, pair.Key );
            }
            if ( total <= 0 ) {
                return weighted[random.Next( weighted.Count )].Value;
            }

            float pick = random.NextFloat( total );
            foreach ( var pair in weighted ) {
                if ( pair.Key <= 0 ) {
                    continue;
                }
                pick -= pair.Key;
                if ( pick < 0 ) {
                    return pair.Value;
                }
            }
            // Rounding can leave a sliver past the end: the last weighted value takes it.
            for ( int i = weighted.Count - 1; ; i-- ) {
                if ( weighted[i].Key > 0 ) {
                    return weighted[i].Value;
                }
            }
        }

        /// <summary>
        /// Adds value to the list kept under key, creating the list on first use.
        /// </summary>
        public static void AddToList<TKey, TValue>( Dictionary<TKey, List<TValue>> dictionary, TKey key, TValue value ) {
            List<TValue> list;
            if ( !dictionary.TryGetValue( key, out list ) ) {
                list = new List<TValue>( );
                dictionary.Add( key, list );
            }
            list.Add( value );
        }

        /// <summary>
        /// Culture-independent text of the number, optionally with a .NET format such as "#,0".
        /// </summary>
        public static string IntToString( this int value, string format = null ) {
            return format == null ? value.ToString( CultureInfo.InvariantCulture ) : value.ToString( format, CultureInfo.InvariantCulture );
        }

        public static string FloatToString( this float value, string format ) {
            return value.ToString( format, CultureInfo.InvariantCulture );
        }

        /// <summary>
        /// The culture-independent number in text, or defaultValue when it is not one.
        /// </summary>
        public static int ParseInt( string text, int defaultValue = 0 ) {
            int value;
            return int.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value ) ? value : defaultValue;
        }

        /// <summary>
        /// The unsigned number in text, or 0 when it is not one.
        /// </summary>
        public static ulong ParseULong( this string text ) {
            ulong value;
            return ulong.TryParse( text, NumberStyles.Integer, CultureInfo.InvariantCulture, out value ) ? value : 0UL;
        }
    }
}
