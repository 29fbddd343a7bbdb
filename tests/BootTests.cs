using System.Diagnostics;
using System.IO;
using Xunit;

/// <summary>
/// The start, in a process of its own as the platform launches it: the boot scene's GameInit
/// brings the platform, storage, config and input up and GameInitScript loads the next scene.
/// </summary>
public class BootTests
{
    private static int RunHost(string steamAppId, out string log)
    {
        string folder = System.AppDomain.CurrentDomain.BaseDirectory;
        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(folder, "host.exe") + "\" 600")
        {
            WorkingDirectory = folder,
            UseShellExecute = false,
            RedirectStandardOutput = true,
        };
        // Each run gets a new storage folder, so no earlier run's saves reach this boot.
        start.EnvironmentVariables["STEAM_STORAGE_DIR"] = TestGame.NewFolder();
        if (steamAppId == null)
        {
            // Removed rather than emptied, so the child sees no app id at all, as when started
            // without the Steam client.
            start.EnvironmentVariables.Remove("SteamAppId");
        }
        else
        {
            start.EnvironmentVariables["SteamAppId"] = steamAppId;
        }
        using (Process process = Process.Start(start))
        {
            // Read everything before waiting, or a child that fills the output pipe blocks and
            // WaitForExit never returns.
            log = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return process.ExitCode;
        }
    }

    [Fact]
    public void BootReachesTheNextScene()
    {
        string log;
        Assert.Equal(0, RunHost("503350", out log));
        Assert.Contains("Steam API initialized", log);
        Assert.Contains("Boot reached scene MainMenu", log);
        Assert.DoesNotContain("Exception", log);
    }

    [Fact]
    public void WithoutTheSteamClientBootLogsTheSteamErrorAndQuits()
    {
        string log;
        Assert.Equal(1, RunHost(null, out log));
        Assert.Contains("Error initializing Steam. Start steam before running the game.", log);
        Assert.Contains("OnApplicationQuit", log);
        Assert.DoesNotContain("Boot reached scene", log);
    }

    [Fact]
    public void AnotherAppIdIsRefused()
    {
        string log;
        Assert.Equal(1, RunHost("480", out log));
        Assert.Contains("Wrong AppID! 480", log);
    }
}
