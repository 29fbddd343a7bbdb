// Makers' framework: runs the framework's background tasks once a frame.
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;

using Lorrevia.Utils;

namespace Lorrevia.Game.Tasks
{
    /// <summary>
    /// Steps each added task (an enumerator, nested ones included) once a frame until it ends.
    /// Made on first use on an object of its own that survives scene loads.
    /// </summary>
    public class TaskManager : MonoBehaviour
    {
        /// <summary>
        /// EndAllTasks gives up after this many steps, so a task that never ends can't hang the quit.
        /// </summary>
        private const int MaxEndSteps = 600;

        private static TaskManager instance;

        private readonly List<IEnumerator> tasks = new List<IEnumerator>();

        public static TaskManager Instance
        {
            get
            {
                if (instance == null)
                {
                    GameObject go = new GameObject("TaskManager");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<TaskManager>();
                }

                return instance;
            }
        }

        /// <summary>
        /// Adds a task; its first step runs on the next frame.
        /// </summary>
        public void AddTask(IEnumerator task)
        {
            if (task == null)
            {
                throw new ArgumentNullException("task");
            }

            tasks.Add(task);
        }

        /// <summary>
        /// Runs the tasks to their end without waiting for frames, calling update before each step
        /// so the platform can deliver what the tasks wait for.
        /// </summary>
        public void EndAllTasks(Action update)
        {
            for (int step = 0; tasks.Count > 0 && step < MaxEndSteps; step++)
            {
                if (update != null)
                {
                    update();
                }

                StepTasks();
            }

            if (tasks.Count > 0)
            {
                Debug.LogWarning("[Tasks] " + tasks.Count + " tasks didn't end");
            }
        }

        /// <summary>
        /// Steps every task once; a task that ends or throws is dropped.
        /// </summary>
        private void StepTasks()
        {
            IEnumerator[] running = tasks.ToArray();
            foreach (IEnumerator task in running)
            {
                bool alive;
                try
                {
                    alive = Coroutines.StepCoroutine(task);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                    alive = false;
                }

                if (!alive)
                {
                    tasks.Remove(task);
                }
            }
        }

        private void Awake()
        {
            if (instance == null)
            {
                instance = this;
            }
        }

        private void Update()
        {
            StepTasks();
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }
    }
}
