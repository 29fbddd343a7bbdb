// The start: does what the engine does for the boot scene, then runs the player loop.
using System;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

/// <summary>
/// Builds the boot scene (camera, jukebox, GameInit, GameInitScript with its error screen), registers the prefabs
/// boot loads and runs frames until GameInitScript loads the next scene, the game quits or the
/// frame count runs out. Exits 0 when the next scene was reached.
/// </summary>
public static class Program
{
    public const string BootScene = "GameInit";
    public const string NextScene = "MainMenu";

    public static int Main(string[] args)
    {
        int maxFrames = args.Length > 0 ? int.Parse(args[0]) : 600;
        bool reached = Boot(maxFrames);
        Debug.Log(reached ? "Boot reached scene " + NextScene : "Boot did not reach scene " + NextScene);
        return reached ? 0 : 1;
    }

    /// <summary>
    /// Starts the boot scene and runs it; true when the next scene was loaded.
    /// </summary>
    public static bool Boot(int maxFrames)
    {
        EngineLoop.Reset(BootScene);
        EngineLoop.RegisterScene(BootScene, null);
        EngineLoop.RegisterScene(NextScene, null);

        GameObject analytics = EngineLoop.NewPrefab("GoogleAnalytics");
        analytics.AddComponent<GoogleAnalyticsV4>();
        analytics.SetActive(false);
        EngineLoop.RegisterResource("GoogleAnalytics", analytics);

        EngineLoop.BuildScene(delegate
        {
            GameObject camera = new GameObject("Main Camera");
            camera.tag = "MainCamera";
            camera.AddComponent<Camera>();
            camera.AddComponent<AudioListener>();

            AudioMixer mixer = new AudioMixer();
            new GameObject("Jukebox").AddComponent<JukeboxScript>().MixerGroup = mixer.FindMatchingGroups("Music")[0];
            new GameObject("GameInit").AddComponent<GameInit>().AudioMixer = mixer;

            GameObject error = new GameObject("InitializationError");
            error.SetActive(false);
            GameInitScript script = new GameObject("GameInitScript").AddComponent<GameInitScript>();
            script.NextScene = NextScene;
            script.ErrorObject = error;
            script.Text = error.AddComponent<UILabel>();
        });

        bool reached = false;
        Action<Scene, LoadSceneMode> onLoaded = delegate (Scene scene, LoadSceneMode mode) { reached |= scene.name == NextScene; };
        SceneManager.sceneLoaded += onLoaded;
        try
        {
            for (int frame = 0; frame < maxFrames && !reached && !EngineLoop.QuitRequested; frame++)
            {
                EngineLoop.Step();
            }
        }
        finally
        {
            SceneManager.sceneLoaded -= onLoaded;
            EngineLoop.Shutdown();
        }
        return reached;
    }
}
