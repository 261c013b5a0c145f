/*
 * Gives each test a temporary game folder with BepInEx/plugins and BepInEx/config. It copies the
 * assembly that defines Plugin in as OutfitSlots.dll, plus the BlueSage stub when asked. Run
 * starts the Host stub through dotnet, types the given lines and closes input. It then requires an
 * exit within 60 seconds, with empty stderr and exit code 0. Stub paths come from the repository
 * root, found by walking up to OutfitSlots.slnx, and from the test's own build configuration.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace OutfitSlots.Tests;

/// <summary>
/// A fresh game folder with the built mod in BepInEx/plugins, and the host run on it as a process
/// with typed lines: one process a run, since the mod keeps static state and patches.
/// </summary>
internal sealed class GameFolder : IDisposable
{
    /// <summary>
    /// A new GUID per instance keeps tests that run at once out of each other's folders.
    /// </summary>
    public readonly string Root = Path.Combine(Path.GetTempPath(), "outfitslots-" + Guid.NewGuid().ToString("N"));
    public string ConfigDir => Path.Combine(Root, "BepInEx", "config");
    public string Store => Path.Combine(ConfigDir, "OutfitSlots.json");
    public string ModConfig => Path.Combine(ConfigDir, "cylatec.ontogether.outfitslots.cfg");

    private static readonly string Repo = FindRepo();
    /// <summary>
    /// Picks the stub build that matches the tests' own build: Release if the base path contains
    /// "/Release/", otherwise Debug.
    /// </summary>
    private static readonly string Configuration = AppContext.BaseDirectory.Contains("/Release/") ? "Release" : "Debug";

    public GameFolder(bool blueSage = false)
    {
        string plugins = Path.Combine(Root, "BepInEx", "plugins");
        Directory.CreateDirectory(plugins);
        Directory.CreateDirectory(ConfigDir);
        File.Copy(typeof(Plugin).Assembly.Location, Path.Combine(plugins, "OutfitSlots.dll"));
        if (blueSage)
            File.Copy(Path.Combine(Repo, "stubs", "BlueSage", "bin", Configuration, "netstandard2.0", "BlueSage.QoL.dll"),
                      Path.Combine(plugins, "BlueSage.QoL.dll"));
    }

    public void Write(string name, string text) => File.WriteAllText(Path.Combine(ConfigDir, name), text);
    public string Read(string relative) => File.ReadAllText(Path.Combine(Root, relative));

    /// <summary>Runs the host with the lines (then end of input) and returns what it printed.</summary>
    public string Run(params string[] lines)
    {
        var start = new ProcessStartInfo("dotnet")
        {
            RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true,
            UseShellExecute = false,
        };
        start.ArgumentList.Add(Path.Combine(Repo, "stubs", "Host", "bin", Configuration, "net10.0", "Host.dll"));
        start.ArgumentList.Add(Root);
        using var host = Process.Start(start)!;
        // Both output streams are read asynchronously before any input is written, so a full pipe
        // can't stall the host while lines are still being fed.
        var error = host.StandardError.ReadToEndAsync();
        var output = host.StandardOutput.ReadToEndAsync();
        foreach (var line in lines) host.StandardInput.WriteLine(line);
        // Closing input gives the host its end of input after the last line.
        host.StandardInput.Close();
        Assert.True(host.WaitForExit(60000), "the host did not quit");
        // Anything on stderr fails the test, even when the exit code is 0.
        Assert.Equal("", error.Result);
        Assert.Equal(0, host.ExitCode);
        return output.Result;
    }

    /// <summary>
    /// An IOException while deleting is ignored, so a leftover lock does not fail a passed test.
    /// </summary>
    public void Dispose() { try { Directory.Delete(Root, true); } catch (IOException) { } }

    private static string FindRepo()
    {
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (dir != null && !File.Exists(Path.Combine(dir.FullName, "OutfitSlots.slnx"))) dir = dir.Parent;
        return dir!.FullName;
    }
}
