// Steam SDK stand-in: callbacks and call results, queued and delivered on SteamAPI.RunCallbacks.
using System;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;

namespace Steamworks
{
    /// <summary>Receives every broadcast of T while registered.</summary>
    public sealed class Callback<T> : IDisposable
    {
        public delegate void DispatchDelegate(T param);

        private DispatchDelegate func;

        private Callback(DispatchDelegate func)
        {
            this.func = func;
        }

        public static Callback<T> Create(DispatchDelegate func)
        {
            Callback<T> callback = new Callback<T>(func);
            Dispatcher.Register(typeof(T), callback);
            return callback;
        }

        internal void Invoke(T param)
        {
            DispatchDelegate f = func;
            if (f != null)
            {
                f(param);
            }
        }

        public void Dispose()
        {
            Dispatcher.Unregister(typeof(T), this);
            func = null;
        }
    }

    /// <summary>Receives the result of one asynchronous call at a time.</summary>
    public sealed class CallResult<T> : IDisposable, Dispatcher.ICallResult
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate func;
        private SteamAPICall_t call = SteamAPICall_t.Invalid;

        private CallResult(APIDispatchDelegate func)
        {
            this.func = func;
        }

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T>(func);
        }

        /// <summary>Waits for the call's result; a call set before is dropped.</summary>
        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            // A null func with none set before is accepted here; Steamworks.NET's Set throws in
            // that case.
            if (func != null)
            {
                this.func = func;
            }
            Cancel();
            call = hAPICall;
            Dispatcher.SetTarget(hAPICall, this);
        }

        public void Cancel()
        {
            if (call != SteamAPICall_t.Invalid)
            {
                Dispatcher.ClearTarget(call, this);
                call = SteamAPICall_t.Invalid;
            }
        }

        void Dispatcher.ICallResult.Dispatch(object result, bool failed)
        {
            call = SteamAPICall_t.Invalid;
            APIDispatchDelegate f = func;
            if (f != null)
            {
                f((T)result, failed);
            }
        }

        public void Dispose()
        {
            Cancel();
            func = null;
        }
    }

    /// <summary>The stand-in's queue: broadcasts and call completions, run in order by RunCallbacks.</summary>
    internal static class Dispatcher
    {
        internal interface ICallResult
        {
            void Dispatch(object result, bool failed);
        }

        private sealed class PendingCall
        {
            public object Result;
            public int Id;
            public bool Completed;
            public ICallResult Target;
        }

        private static readonly object sync = new object();
        private static List<Action> queue = new List<Action>();
        private static readonly Dictionary<Type, List<object>> callbacks = new Dictionary<Type, List<object>>();
        private static readonly Dictionary<ulong, PendingCall> calls = new Dictionary<ulong, PendingCall>();
        private static ulong nextCall = 1;
        private static int generation;

        internal static void Register(Type type, object callback)
        {
            lock (sync)
            {
                List<object> list;
                if (!callbacks.TryGetValue(type, out list))
                {
                    list = new List<object>();
                    callbacks[type] = list;
                }
                list.Add(callback);
            }
        }

        internal static void Unregister(Type type, object callback)
        {
            lock (sync)
            {
                List<object> list;
                if (callbacks.TryGetValue(type, out list))
                {
                    list.Remove(callback);
                }
            }
        }

        /// <summary>Queues an action for the next RunCallbacks.</summary>
        internal static void Enqueue(Action action)
        {
            lock (sync)
            {
                queue.Add(action);
            }
        }

        /// <summary>Queues a broadcast of data to every registered Callback&lt;T&gt;.</summary>
        internal static void Post<T>(T data)
        {
            Enqueue(() => Broadcast(data));
        }

        private static void Broadcast<T>(T data)
        {
            object[] targets;
            lock (sync)
            {
                List<object> list;
                if (!callbacks.TryGetValue(typeof(T), out list) || list.Count == 0)
                {
                    return;
                }
                targets = list.ToArray();
            }
            foreach (object target in targets)
            {
                ((Callback<T>)target).Invoke(data);
            }
        }

        /// <summary>
        /// Starts an asynchronous call; the result is made on the next RunCallbacks and handed to the
        /// CallResult set for the call (or kept for GetAPICallResult).
        /// </summary>
        internal static SteamAPICall_t Call<T>(int id, Func<T> complete)
        {
            SteamAPICall_t handle;
            PendingCall pending = new PendingCall { Id = id };
            lock (sync)
            {
                handle = new SteamAPICall_t(nextCall++);
                calls[handle.m_SteamAPICall] = pending;
            }
            Enqueue(() =>
            {
                T result = complete();
                ICallResult target;
                lock (sync)
                {
                    pending.Result = result;
                    pending.Completed = true;
                    target = pending.Target;
                    if (target != null)
                    {
                        calls.Remove(handle.m_SteamAPICall);
                    }
                }
                if (target != null)
                {
                    // Results are always delivered with failed false; in Steam, a call can report
                    // an I/O failure.
                    target.Dispatch(result, false);
                }
            });
            return handle;
        }

        internal static void SetTarget(SteamAPICall_t call, ICallResult target)
        {
            lock (sync)
            {
                PendingCall pending;
                if (!calls.TryGetValue(call.m_SteamAPICall, out pending))
                {
                    return;
                }
                pending.Target = target;
                if (pending.Completed)
                {
                    // Finished before anyone waited for it: handed over on the next RunCallbacks.
                    calls.Remove(call.m_SteamAPICall);
                    object result = pending.Result;
                    queue.Add(() => target.Dispatch(result, false));
                }
            }
        }

        internal static void ClearTarget(SteamAPICall_t call, ICallResult target)
        {
            lock (sync)
            {
                PendingCall pending;
                if (calls.TryGetValue(call.m_SteamAPICall, out pending) && pending.Target == target)
                {
                    pending.Target = null;
                }
            }
        }

        internal static bool IsCompleted(SteamAPICall_t call, out bool failed)
        {
            lock (sync)
            {
                PendingCall pending;
                if (!calls.TryGetValue(call.m_SteamAPICall, out pending))
                {
                    failed = true;
                    return false;
                }
                failed = false;
                return pending.Completed;
            }
        }

        /// <summary>Copies a completed call's result into the buffer and frees the call.</summary>
        internal static bool GetResult(SteamAPICall_t call, IntPtr buffer, int size, int id, out bool failed)
        {
            failed = true;
            object result;
            lock (sync)
            {
                PendingCall pending;
                if (!calls.TryGetValue(call.m_SteamAPICall, out pending) || !pending.Completed || pending.Id != id
                    || buffer == IntPtr.Zero || size != Marshal.SizeOf(pending.Result))
                {
                    return false;
                }
                calls.Remove(call.m_SteamAPICall);
                result = pending.Result;
            }
            Marshal.StructureToPtr(result, buffer, false);
            failed = false;
            return true;
        }

        /// <summary>Runs what was queued before this call; later items wait for the next run.</summary>
        internal static void Run()
        {
            List<Action> run;
            int runGeneration;
            lock (sync)
            {
                if (queue.Count == 0)
                {
                    return;
                }
                run = queue;
                queue = new List<Action>();
                runGeneration = generation;
            }
            Exception first = null;
            foreach (Action action in run)
            {
                if (runGeneration != generation)
                {
                    // SteamAPI.Shutdown ran inside a callback: the rest is dropped.
                    break;
                }
                try
                {
                    action();
                }
                catch (Exception ex)
                {
                    if (first == null)
                    {
                        first = ex;
                    }
                }
            }
            if (first != null)
            {
                ExceptionDispatchInfo.Capture(first).Throw();
            }
        }

        /// <summary>Drops queued items, pending calls and registrations (SteamAPI.Shutdown).</summary>
        internal static void Reset()
        {
            lock (sync)
            {
                generation++;
                queue.Clear();
                calls.Clear();
                callbacks.Clear();
            }
        }
    }
}
