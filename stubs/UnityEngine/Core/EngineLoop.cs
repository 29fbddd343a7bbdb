// Engine stand-in: the stand-in's OWN driver for the host (not an engine API): frames, assets, scenes, quitting.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    /// <summary>Does what the engine's player loop does. Each Step is one frame of FrameTime seconds:
    /// scene loads asked for, Start, FixedUpdate, Update, coroutines, LateUpdate, end-of-frame
    /// coroutines, then the Destroy calls that fall due.</summary>
    public static class EngineLoop
    {
        public const float FrameTime = 1f / 60f;

        private static readonly List<GameObject> sceneObjects = new List<GameObject>();
        private static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
        private static readonly List<Coroutine> coroutines = new List<Coroutine>();
        private static readonly List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
        internal static readonly Dictionary<string, Object> Registered = new Dictionary<string, Object>(StringComparer.OrdinalIgnoreCase);
        internal static readonly List<KeyValuePair<string, Action>> Scenes = new List<KeyValuePair<string, Action>>();

        /// <summary>Set by Application.Quit.</summary>
        public static bool QuitRequested { get; internal set; }

        /// <summary>Forgets every object, asset, scene and the clock, and starts over in a scene of that name.</summary>
        public static void Reset(string firstScene)
        {
            foreach (GameObject go in sceneObjects.ToArray())
                if (go.transform.parent == null) DestroyNow(go);
            sceneObjects.Clear();
            behaviours.Clear();
            coroutines.Clear();
            destroys.Clear();
            Registered.Clear();
            Scenes.Clear();
            Resources.Reset();
            Time.Reset();
            QuitRequested = false;
            Deferring = false;
            SceneManager.Reset(firstScene);
        }

        /// <summary>A prefab: a game object outside every scene, whose scripts don't run until it is instantiated.</summary>
        public static GameObject NewPrefab(string name) => new GameObject(name, 0);

        /// <summary>Makes Resources.Load(path) return the asset (a prefab, a scriptable object, ...).</summary>
        public static void RegisterResource(string path, Object asset) { Registered[ResourceKey(path)] = asset; }

        /// <summary>Names a scene of the build (its build index is the order of these calls); build, when given,
        /// makes the scene's objects when it loads.</summary>
        public static void RegisterScene(string name, Action build) { Scenes.Add(new KeyValuePair<string, Action>(name, build)); }

        /// <summary>Runs build (which makes a scene's objects and sets their fields), then wakes what it made,
        /// as a scene load does: no Awake or OnEnable runs before build returns.</summary>
        public static void BuildScene(Action build)
        {
            bool outer = Deferring;
            Deferring = true;
            try { build(); }
            finally { Deferring = outer; }
            if (outer) return;
            foreach (GameObject go in SceneObjects())
                if (go.transform.parent == null) go.RefreshTree();
        }

        /// <summary>Set while BuildScene runs: activation waits.</summary>
        internal static bool Deferring { get; private set; }

        /// <summary>Sends OnApplicationQuit to every script, then destroys the scenes' objects.</summary>
        public static void Shutdown()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (!b.m_Destroyed && b.m_Awoken) Messages.Send(b, "OnApplicationQuit");
            foreach (GameObject go in sceneObjects.ToArray())
                if (!go.m_Destroyed && go.transform.parent == null) DestroyNow(go);
            Purge();
        }

        /// <summary>Runs one frame.</summary>
        public static void Step()
        {
            Time.frameCount++;
            Time.unscaledDeltaTime = FrameTime;
            Time.unscaledTime += FrameTime;
            Time.time += FrameTime * Time.timeScale;

            SceneManager.ProcessPending();
            RunStarts();
            while (Time.fixedDeltaTime > 0f && Time.FixedTime + Time.fixedDeltaTime <= Time.time)
            {
                Time.FixedTime += Time.fixedDeltaTime;
                Time.InFixedUpdate = true;
                try { SendAll("FixedUpdate"); }
                finally { Time.InFixedUpdate = false; }
            }
            RunStarts();
            SendAll("Update");
            foreach (Coroutine c in coroutines.ToArray())
                if (c.CanResume()) c.Advance();
            SendAll("LateUpdate");
            foreach (Coroutine c in coroutines.ToArray())
                if (c.WaitsForEndOfFrame) c.Advance();
            RunDestroys();
            Purge();
        }

        private static void RunStarts()
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
            {
                if (b.m_Started || !b.m_On || b.m_Destroyed) continue;
                b.m_Started = true;
                Messages.Send(b, "Start");
            }
        }

        private static void SendAll(string message)
        {
            foreach (MonoBehaviour b in behaviours.ToArray())
                if (b.m_On && b.m_Started && !b.m_Destroyed) Messages.Send(b, message);
        }

        private static void RunDestroys()
        {
            for (int pass = 0; pass < 8; pass++)
            {
                var due = destroys.Where(d => d.Value <= Time.time).ToList();
                if (due.Count == 0) return;
                destroys.RemoveAll(d => d.Value <= Time.time);
                foreach (KeyValuePair<Object, float> d in due) DestroyNow(d.Key);
            }
        }

        private static void Purge()
        {
            sceneObjects.RemoveAll(go => go.m_Destroyed);
            behaviours.RemoveAll(b => b.m_Destroyed);
            coroutines.RemoveAll(c => c.IsDone);
        }

        // ---- For the object model ----

        internal static void AddSceneObject(GameObject go) => sceneObjects.Add(go);
        internal static void AddBehaviour(MonoBehaviour b) => behaviours.Add(b);
        internal static void AddCoroutine(Coroutine c) => coroutines.Add(c);

        /// <summary>The live game objects of the loaded scenes, oldest first.</summary>
        internal static IEnumerable<GameObject> SceneObjects() => sceneObjects.Where(go => !go.m_Destroyed && go.m_Scene != 0).ToArray();

        internal static Coroutine[] CoroutinesOf(MonoBehaviour owner) => coroutines.Where(c => c.m_Owner == (object)owner && !c.IsDone).ToArray();

        internal static void ScheduleDestroy(Object obj, float at) => destroys.Add(new KeyValuePair<Object, float>(obj, at));

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_Destroyed) return;
            if (obj is GameObject go) go.DestroyTree();
            else if (obj is Component c) c.DestroyComponent();
            else obj.m_Destroyed = true;
        }

        /// <summary>A resource path as a key: forward slashes, no leading or trailing slash.</summary>
        internal static string ResourceKey(string path) => (path ?? string.Empty).Replace('\\', '/').Trim('/');

        /// <summary>The UNITY_RESOURCES folders; else the program's folder.</summary>
        internal static IEnumerable<string> ResourceRoots()
        {
            var roots = new List<string>();
            string env = Environment.GetEnvironmentVariable("UNITY_RESOURCES");
            if (!string.IsNullOrEmpty(env)) roots.AddRange(env.Split(new[] { Path.PathSeparator }, StringSplitOptions.RemoveEmptyEntries));
            if (roots.Count == 0) roots.Add(AppDomain.CurrentDomain.BaseDirectory);
            return roots;
        }
    }
}
