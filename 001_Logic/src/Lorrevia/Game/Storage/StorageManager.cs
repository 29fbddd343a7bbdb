// Makers' framework: queues the storage work of the game and runs it in order.
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Lorrevia.Game.Tasks;
using Lorrevia.Utils;

namespace Lorrevia.Game.Storage
{
    /// <summary>
    /// Keeps each player's storage device and runs the posted workers one a frame, in the order
    /// posted: the worker gets the opened container, then its done callback gets the parameters and
    /// the exception the worker threw, if any. The platform subclass supplies the devices.
    /// </summary>
    public abstract class StorageManager : IDisposable
    {
        protected static StorageManager instance;

        private readonly Dictionary<PlayerIndex, IStorageDevice> devices = new Dictionary<PlayerIndex, IStorageDevice>();
        private readonly Queue<Job> jobs = new Queue<Job>();
        private bool running;

        public static StorageManager Instance
        {
            get { return instance; }
        }

        /// <summary>
        /// Asks the player to choose a storage device; the handler gets it, or null. False if it
        /// could not even be asked.
        /// </summary>
        public abstract bool AskForStorageDevice(PlayerIndex who, Action<IStorageDevice, PlayerIndex> handler);

        /// <summary>
        /// Opens the storage shared by every player of the machine.
        /// </summary>
        protected abstract IStorageFile OpenMachineStorage();

        /// <summary>
        /// Sets (or, with null, forgets) the player's storage device.
        /// </summary>
        protected void setStorageDevice(PlayerIndex who, IStorageDevice device)
        {
            if (device == null)
            {
                devices.Remove(who);
            }
            else
            {
                devices[who] = device;
            }
        }

        /// <summary>
        /// Whether the player has a connected storage device.
        /// </summary>
        public bool PlayerStorageDeviceReady(PlayerIndex who)
        {
            IStorageDevice device;
            return devices.TryGetValue(who, out device) && device != null && device.IsConnected;
        }

        /// <summary>
        /// Queues a worker on the player's container, or on the machine storage when who is null.
        /// A player without a ready device gets a null container.
        /// </summary>
        /// <param name="worker">Gets the container, the parameters and a future for debug text
        /// that is logged if the worker throws.</param>
        /// <param name="done">Gets the parameters and the worker's exception (null if none). May be null.</param>
        public void Post(PlayerIndex? who, Action<IStorageFile, object, Future<string>> worker, object parameters, Action<object, Exception> done = null)
        {
            if (worker == null)
            {
                throw new ArgumentNullException("worker");
            }

            jobs.Enqueue(new Job(who, worker, parameters, done));

            if (!running)
            {
                running = true;
                TaskManager.Instance.AddTask(RunJobs());
            }
        }

        private IEnumerator RunJobs()
        {
            while (jobs.Count > 0)
            {
                RunJob(jobs.Dequeue());
                yield return null;
            }

            running = false;
        }

        private void RunJob(Job job)
        {
            IStorageFile container = null;
            Exception error = null;
            Future<string> debugInfo = new Future<string>();

            try
            {
                container = job.Who.HasValue ? OpenPlayerStorage(job.Who.Value) : OpenMachineStorage();
                job.Worker(container, job.Parameters, debugInfo);
            }
            catch (Exception e)
            {
                error = e;
                Debug.LogError("[Storage] Worker failed: " + debugInfo.Value);
                Debug.LogException(e);
            }
            finally
            {
                if (container != null)
                {
                    container.Dispose();
                }
            }

            if (job.Done != null)
            {
                try
                {
                    job.Done(job.Parameters, error);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private IStorageFile OpenPlayerStorage(PlayerIndex who)
        {
            if (!PlayerStorageDeviceReady(who))
            {
                return null;
            }

            return devices[who].OpenContainer();
        }

        /// <summary>
        /// Runs what is still queued, then forgets the devices and the singleton.
        /// </summary>
        public virtual void Dispose()
        {
            while (jobs.Count > 0)
            {
                RunJob(jobs.Dequeue());
            }

            devices.Clear();
            if (instance == this)
            {
                instance = null;
            }
        }

        private sealed class Job
        {
            public readonly PlayerIndex? Who;
            public readonly Action<IStorageFile, object, Future<string>> Worker;
            public readonly object Parameters;
            public readonly Action<object, Exception> Done;

            public Job(PlayerIndex? who, Action<IStorageFile, object, Future<string>> worker, object parameters, Action<object, Exception> done)
            {
                Who = who;
                Worker = worker;
                Parameters = parameters;
                Done = done;
            }
        }
    }
}
