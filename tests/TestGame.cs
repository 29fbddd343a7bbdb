// Test helpers: do the engine's and the platform's part, as the boot scene and GameInit do.
using System;
using System.IO;
using Lorrevia.Game;
using Lorrevia.Game.Steam;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class TestGame
{
    public const uint AppId = 503350;

    private class Host : MonoBehaviour
    {
    }

    /// <summary>
    /// A fresh engine with the Steam platform up and player One signed in, as
    /// GameInit.InitializePlatform leaves it; Steam storage goes to a new temporary folder.
    /// </summary>
    public static SteamPlatformInterface StartPlatform()
    {
        Stop();
        Environment.SetEnvironmentVariable("SteamAppId", AppId.ToString());
        Environment.SetEnvironmentVariable("STEAM_STORAGE_DIR", NewFolder());
        MonoBehaviour host = new GameObject("Host").AddComponent<Host>();
        Assert.Equal(SteamPlatformInterface.InitResult.Correct, SteamPlatformInterface.Init(host, AppId));
        return SteamPlatformInterface.Instance;
    }

    /// <summary>
    /// Shuts the platform down and starts an empty engine.
    /// </summary>
    public static void Stop()
    {
        if (PlatformInterface.Instance != null)
        {
            PlatformInterface.Instance.Dispose();
        }
        EngineLoop.Reset("Test");
    }

    /// <summary>
    /// Runs frames, pumping the platform first as GameInit.Update does, until done is true.
    /// </summary>
    public static void StepUntil(Func<bool> done, int maxFrames = 600)
    {
        for (int frame = 0; frame < maxFrames && !done(); frame++)
        {
            Step();
        }
        Assert.True(done(), "not done after " + maxFrames + " frames");
    }

    public static void Step(int frames = 1)
    {
        for (int frame = 0; frame < frames; frame++)
        {
            if (PlatformInterface.Instance != null)
            {
                PlatformInterface.Instance.Update();
            }
            EngineLoop.Step();
        }
    }

    public static string NewFolder()
    {
        string folder = Path.Combine(Path.GetTempPath(), "game-tests", Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(folder);
        return folder;
    }
}
