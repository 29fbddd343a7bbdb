// Engine stand-in: scenes: loads keep the name, drop the objects not kept, make what the host registered, raise sceneLoaded.
using System;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    /// <summary>How a scene load treats the scenes already loaded.</summary>
    public enum LoadSceneMode
    {
        Single = 0,
        Additive = 1,
    }

    /// <summary>A handle to a loaded (or once loaded) scene.</summary>
    public struct Scene
    {
        internal readonly int m_Handle;

        internal Scene(int handle) { m_Handle = handle; }

        private SceneManager.SceneData Data => SceneManager.Find(m_Handle);

        public string name => Data?.Name;
    }

    /// <summary>Loads and unloads scenes. A load takes effect at the start of the next frame.</summary>
    public static class SceneManager
    {
        internal sealed class SceneData
        {
            public int Handle;
            public string Name;
            public bool Loaded;
        }

        private sealed class Pending
        {
            public string Name;
            public LoadSceneMode Mode;
            public Scene Unload;
            public AsyncOperation Operation;
        }

        /// <summary>The scene that DontDestroyOnLoad moves objects to; never unloaded, not counted.</summary>
        internal const int DontDestroyHandle = -1;

        private static readonly List<SceneData> all = new List<SceneData>();
        private static readonly List<SceneData> loaded = new List<SceneData>();
        private static readonly List<Pending> pending = new List<Pending>();
        private static int nextHandle = 1;
        private static SceneData active;
        private static int building;

        static SceneManager() { Reset("Untitled"); }

        /// <summary>Raised after a scene has loaded and its objects woke.</summary>
        public static event Action<Scene, LoadSceneMode> sceneLoaded;

        public static int sceneCount => loaded.Count;

        public static Scene GetActiveScene() => new Scene(active?.Handle ?? 0);

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= loaded.Count) throw new ArgumentException("Index out of range");
            return new Scene(loaded[index].Handle);
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = Find(scene.m_Handle);
            if (data == null || !data.Loaded) return false;
            active = data;
            return true;
        }

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);

        public static void LoadScene(string sceneName, LoadSceneMode mode) => LoadSceneAsync(sceneName, mode);

        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);

        /// <summary>
        /// Queues any name. A name no scene is registered for still loads, as an empty scene, where
        /// Unity logs an error and loads nothing.
        /// </summary>
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            var op = new AsyncOperation(false);
            pending.Add(new Pending { Name = sceneName, Mode = mode, Operation = op });
            return op;
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            if (Find(scene.m_Handle) == null) return null;
            var op = new AsyncOperation(false);
            // The last loaded scene is queued too, though Unity refuses to unload the last loaded
            // scene.
            pending.Add(new Pending { Unload = scene, Operation = op });
            return op;
        }

        // ---- The stand-in's own part ----

        /// <summary>The scene new game objects go to.</summary>
        internal static int ActiveHandle => building != 0 ? building : (active?.Handle ?? 0);

        internal static SceneData Find(int handle) => all.Find(s => s.Handle == handle);

        internal static void Reset(string firstScene)
        {
            all.Clear();
            loaded.Clear();
            pending.Clear();
            building = 0;
            active = null;
            Create(firstScene);
        }

        /// <summary>Runs the loads and unloads asked for, in order, up to one that may not activate yet.</summary>
        internal static void ProcessPending()
        {
            while (pending.Count > 0 && pending[0].Operation.allowSceneActivation)
            {
                Pending p = pending[0];
                pending.RemoveAt(0);
                if (p.Name == null) Unload(Find(p.Unload.m_Handle));
                else Load(p.Name, p.Mode);
                p.Operation.Finish();
            }
        }

        private static void Load(string name, LoadSceneMode mode)
        {
            if (mode == LoadSceneMode.Single)
            {
                foreach (SceneData s in loaded.ToArray()) Unload(s);
                Time.LevelLoadTime = Time.time;
            }
            SceneData scene = Create(name);
            if (mode == LoadSceneMode.Single) active = scene;
            int index = EngineLoop.Scenes.FindIndex(s => s.Key == name);
            if (index >= 0 && EngineLoop.Scenes[index].Value != null)
            {
                building = scene.Handle;
                try { EngineLoop.BuildScene(EngineLoop.Scenes[index].Value); }
                finally { building = 0; }
            }
            sceneLoaded?.Invoke(new Scene(scene.Handle), mode);
        }

        private static SceneData Create(string name)
        {
            var scene = new SceneData
            {
                Handle = nextHandle++,
                Name = name,
                Loaded = true,
            };
            all.Add(scene);
            loaded.Add(scene);
            if (active == null) active = scene;
            return scene;
        }

        private static void Unload(SceneData scene)
        {
            if (scene == null || !scene.Loaded) return;
            foreach (GameObject go in EngineLoop.SceneObjects())
                if (go.m_Scene == scene.Handle && go.transform.parent == null) EngineLoop.DestroyNow(go);
            scene.Loaded = false;
            loaded.Remove(scene);
            if (active == scene) active = loaded.Count > 0 ? loaded[0] : null;
        }
    }
}
