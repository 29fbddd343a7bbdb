/*
 * Helpers for Unity coroutines: manual stepping of nested iterators, simple waits, easing curves,
 * a value tween, delayed and sequenced tasks, and running two iterators side by side.
 * StepCoroutine is the core of Multiplex; it advances the innermost IEnumerator a coroutine has
 * yielded before advancing the coroutine itself. LerpValue uses the easing functions to shape its
 * progress. The StartCoroutine extension replaces whatever coroutine a stored handle was tracking.
 */
using System.Collections;
using UnityEngine;

namespace Lorrevia.Utils {
    public static class Coroutines {
        /// <summary>
        /// Advances coroutine by one step. It first recurses into a yielded IEnumerator and only
        /// moves the outer coroutine once the nested one has finished. Returns false when the whole
        /// chain is done or coroutine is null. A yielded object that is not an IEnumerator is not
        /// waited on; the next call simply moves on.
        /// </summary>
        public static bool StepCoroutine( IEnumerator coroutine ) {
            if ( coroutine == null ) {
                return false;
            }

            IEnumerator nested = coroutine.Current as IEnumerator;

            if ( nested != null && StepCoroutine( nested ) ) {
                return true;
            }

            return coroutine.MoveNext( );
        }

        [System.Obsolete( "Use UnityEngine.WaitForSecondsRealtime" )]
        public static IEnumerator WaitForRealSeconds( float time ) {
            float start = Time.realtimeSinceStartup;
            while ( Time.realtimeSinceStartup < start + time ) {
                yield return null;
            }
        }

        /// <summary>
        /// Waits on scaled Time.time, so it does not advance while the time scale is zero.
        /// </summary>
        public static IEnumerator WaitForSeconds( float time ) {
            float start = Time.time;
            while ( Time.time < start + time ) {
                yield return null;
            }
        }

        /// <summary>
        /// Piecewise bounce curve over t from 0 to 1 that ends at c. The first arc is a parabola
        /// that reaches c at t = 1/2.75, and later segments dip below c by an amount scaled by a.
        /// For example, t = 0.5 shifts to about -0.045, giving 0.766 with a = 1 and about 0.672
        /// with the default a.
        /// </summary>
        public static float easeOutBounceHelper( float t, float c, float a ) {
            // Returns c exactly at t = 1 instead of relying on the last segment's floating-point
            // result.
            if ( t == 1.0f ) {
                return c;
            }

            if ( ( t ) < ( 1 / 2.75f ) ) {
                return c * ( 7.5625f * ( t ) * ( t ) );
            } else if ( t < ( 2 / 2.75f ) ) {
                t -= ( 1.5f / 2.75f );
                return -a * ( 1.0f - (7.5625f * ( t ) * ( t ) + 0.75f ) ) + c;
            } else if ( t < ( 2.5f / 2.75f ) ) {
                t -= ( 2.25f / 2.75f );
                return -a * ( 1.0f - (7.5625f * ( t ) * ( t ) + 0.9375f ) ) + c;
            } else {
                t -= ( 2.625f / 2.75f );
                return -a * ( 1.0f - (7.5625f * ( t ) * ( t ) + 0.984375f ) ) + c;
            }
        }

        public static float easeOutBounce( float t, float a = 1.40158f ) {
            return easeOutBounceHelper( t, 1, a );
        }

        /// <summary>
        /// Decaying sine ease with end value c, amplitude a and period p. t = 0 and t = 1 return 0
        /// and c exactly. An amplitude below c is raised to c with a quarter-period phase;
        /// otherwise the phase comes from asin(c / a).
        /// </summary>
        public static float easeOutElasticHelper( float t, float c, float a, float p ) {
            if ( t == 0 ) {
                return 0;
            } else if ( t == 1 ) {
                return c;
            }

            float s;
            if ( a < c ) {
                a = c;
                s = p / 4.0f;
            } else {
                s = p / ( 2.0f * Mathf.PI ) * Mathf.Asin( c / a );
            }

            return a * Mathf.Pow( 2, -10 * t ) * Mathf.Sin( ( t - s ) * ( 2.0f * Mathf.PI ) / p ) + c;
        }

        /// <summary>
        /// The 0.4 amplitude is below c = 1, so the helper uses amplitude 1 and phase 0.3 / 4 =
        /// 0.075.
        /// </summary>
        public static float easeOutElastic( float t ) {
            return easeOutElasticHelper( t, 1, 0.4f, 0.3f );
        }

        public enum LerpType {
            Linear,
            Square,
            SquareRoot,
            Sinerp,
            Coserp,
            SmoothStep,
            Bounce,
            Elastic
        }

        /// <summary>
        /// Calls action every frame with a value eased from 'from' toward 'to' over timeSeconds of
        /// scaled or unscaled time, then once more with 'to' exactly. A null action ends at once. A
        /// duration of zero or less skips the loop and only reports 'to'.
        /// </summary>
        public static IEnumerator LerpValue( float from, float to, System.Action<float> action,
            LerpType lerpType, float timeSeconds, bool useUnscaled = false ) {
            if ( action == null ) {
                yield break;
            }

            float startTime = useUnscaled ? Time.unscaledTime : Time.time;

            float diff;

            while ( ( diff = ( useUnscaled ? Time.unscaledTime : Time.time ) - startTime ) < timeSeconds ) {
                // Raw progress runs from 0 up to just under 1 and is then reshaped by the chosen
                // curve; Linear leaves it unchanged.
                float progress = diff / timeSeconds;

                switch ( lerpType ) {
                case LerpType.Square:
                    progress *= progress;
                    break;

                case LerpType.SquareRoot:
                    progress = Mathf.Sqrt( progress );
                    break;

                case LerpType.Sinerp:
                    progress = Mathf.Sin( progress * Mathf.PI * 0.5f );
                    break;

                case LerpType.Coserp:
                    progress = 1.0f - Mathf.Cos( progress * Mathf.PI * 0.5f );
                    break;

                case LerpType.SmoothStep:
                    // Quintic smoothstep, 6t^5 - 15t^4 + 10t^3, which is flat at both ends; t =
                    // 0.5 stays 0.5.
                    progress = progress * progress * progress * ( progress * ( 6.0f * progress - 15.0f ) + 10.0f );
                    break;

                case LerpType.Bounce:
                    progress = easeOutBounce( progress );
                    break;

                case LerpType.Elastic:
                    progress = easeOutElastic( progress );
                    break;
                }

                float value = Mathf.Lerp( from, to, progress );
                action( value );
                yield return null;
            }
            // Ensures the last call lands exactly on 'to', since the loop exits before progress
            // reaches 1.
            action( to );
        }

        /// <summary>
        /// Runs action after time seconds, using Unity's scaled or realtime wait.
        /// </summary>
        public static IEnumerator DelayTask( float time, System.Action action, bool realtime = false ) {
            if ( realtime ) {
                yield return new WaitForSecondsRealtime( time );
            } else {
                yield return new WaitForSeconds( time );
            }
            action( );
        }

        /// <summary>
        /// Waits one frame, and optionally until the end of that next frame as well, before running
        /// action.
        /// </summary>
        public static IEnumerator DelayOneFrame( System.Action action, bool untilEnd = false ) {
            yield return null;
            if ( untilEnd ) {
                yield return new WaitForEndOfFrame( );
            }
            action( );
        }

        public static IEnumerator DelayUntilEndOfFrame( System.Action action ) {
            yield return new WaitForEndOfFrame( );
            action( );
        }


        /// <summary>
        /// Yields the action enumerator after the delay so Unity runs it as a nested coroutine. The
        /// scaled wait uses this class's own WaitForSeconds iterator, which StepCoroutine can also
        /// step.
        /// </summary>
        public static IEnumerator DelayTask( float time, IEnumerator action, bool realtime = false ) {
            if ( realtime ) {
                yield return new WaitForSecondsRealtime( time );
            } else {
                yield return Coroutines.WaitForSeconds( time );
            }
            yield return action;
        }

        /// <summary>
        /// Yields each enumerator in turn; when Unity drives it, each one finishes before the next
        /// starts.
        /// </summary>
        public static IEnumerator Sequence( params IEnumerator[] actions ) {
            foreach ( IEnumerator action in actions ) {
                yield return action;
            }
        }

        /// <summary>
        /// Steps both iterators once per frame until both are done. The &amp;&amp; short-circuit
        /// stops stepping an iterator once it has finished, and one final null is yielded after
        /// both end.
        /// </summary>
        public static IEnumerator Multiplex( IEnumerator action1, IEnumerator action2 ) {
            bool action1Running = true;
            bool action2Running = true;

            do {
                action1Running = action1Running && StepCoroutine( action1 );
                action2Running = action2Running && StepCoroutine( action2 );
                yield return null;
            }
            while ( action1Running || action2Running );
        }

        /// <summary>
        /// Stops the coroutine held in stored, if any, then starts task and stores its handle
        /// there, so each handle field tracks one running coroutine.
        /// </summary>
        public static void StartCoroutine( this MonoBehaviour behaviour, ref Coroutine stored, IEnumerator task ) {
            if ( stored != null ) {
                behaviour.StopCoroutine( stored );
            }
            stored = behaviour.StartCoroutine( task );
        }
    }
}
