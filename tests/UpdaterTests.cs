/*
 * Builds a small old game install and a zipped new version in a temporary folder, runs the real
 * updater.exe under Mono against it, and checks the folder, the output, the exit code and the
 * config folder afterwards. Run gives the updater its download address and config folder through
 * environment variables. The last test starts the updater from the menu scene instead, through
 * those same variables set in this process. WaitFor polls for the marker file that the new
 * executable writes when it starts.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Threading;
using UnityEngine;
using Xunit;

/// <summary>Starts the built updater.exe under Mono on a temporary game folder, with its own
/// download address and config folder, and Enter on standard input.</summary>
public class UpdaterTests : IDisposable
{
    readonly string dir = Path.Combine(Path.GetTempPath(), "updtest" + Guid.NewGuid().ToString("N"));
    readonly string game, config, zip;
    static readonly string updater = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "updater.exe");

    /// <summary>
    /// The old install has Old.exe, Old_Data, an old lib.dll and a copy of the built updater. The
    /// new version is compiled with mcs so that, once started, it leaves a "started" file beside
    /// itself.
    /// </summary>
    public UpdaterTests()
    {
        game = Directory.CreateDirectory(Path.Combine(dir, "game")).FullName;
        config = Directory.CreateDirectory(Path.Combine(dir, "config")).FullName;
        File.WriteAllText(Path.Combine(game, "Old.exe"), "old");
        File.WriteAllText(Path.Combine(game, "lib.dll"), "old lib");
        Directory.CreateDirectory(Path.Combine(game, "Old_Data"));
        File.Copy(updater, Path.Combine(game, "updater.exe"));
        // The new version: an .exe that leaves a mark when it runs, its data folder, an updater and
        // a newer lib.dll.
        string src = Directory.CreateDirectory(Path.Combine(dir, "new")).FullName;
        File.WriteAllText(Path.Combine(dir, "New.cs"), "class P { static void Main() { System.IO.File.WriteAllText(System.AppDomain.CurrentDomain.BaseDirectory + \"started\", \"\"); } }");
        Process.Start("mcs", "-out:\"" + Path.Combine(src, "New.exe") + "\" \"" + Path.Combine(dir, "New.cs") + "\"").WaitForExit();
        Directory.CreateDirectory(Path.Combine(src, "New_Data"));
        File.WriteAllText(Path.Combine(src, "New_Data", "level0"), "level");
        // The zip carries a different updater.exe, so a test can see whether the running updater
        // overwrites itself.
        File.WriteAllText(Path.Combine(src, "updater.exe"), "newer updater");
        File.WriteAllText(Path.Combine(src, "lib.dll"), "new lib");
        zip = Path.Combine(dir, "latest.zip");
        ZipFile.CreateFromDirectory(src, zip);
    }

    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>
    /// Returns the exit code and collects everything the updater wrote.
    /// </summary>
    int Run(string url, string args, out string output)
    {
        var psi = new ProcessStartInfo("mono", "\"" + updater + "\" " + args) { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
        psi.EnvironmentVariables["UPDATER_URL"] = url;
        psi.EnvironmentVariables["XDG_CONFIG_HOME"] = config;
        using (Process p = Process.Start(psi))
        {
            // Standard output is read in the background before waiting, so a full pipe cannot
            // stall the child while this side waits for it to end.
            var read = p.StandardOutput.ReadToEndAsync();
            // Enter comes as a user's would, after the message: Mono's sound, played in the
            // background, can hang a process that ends while it still plays.
            Thread.Sleep(1500);
            try { p.StandardInput.WriteLine(); }
            catch (IOException) { } // it ended without waiting
            // A run longer than 60 seconds is killed and fails the test instead of hanging it.
            bool exited = p.WaitForExit(60000);
            if (!exited) p.Kill();
            Assert.True(exited);
            output = read.Result;
            return p.ExitCode;
        }
    }

    /// <summary>
    /// Checks up to 100 times, 100 ms apart, so about ten seconds, then gives one last answer.
    /// </summary>
    static bool WaitFor(Func<bool> done)
    {
        for (int i = 0; i < 100 && !done(); i++) Thread.Sleep(100);
        return done();
    }

    [Fact]
    public void UpdatesTheGameFolderRemovesTheOldVersionAndStartsTheNewOne()
    {
        // Files of the same name, at the top and in a folder, are replaced.
        Directory.CreateDirectory(Path.Combine(game, "New_Data"));
        File.WriteAllText(Path.Combine(game, "New_Data", "level0"), "old level");
        string output;
        // Exit code 1 is expected here, with the game folder and the old executable's path given
        // without ".exe".
        Assert.Equal(1, Run(new Uri(zip).AbsoluteUri, "\"" + game + "\" \"" + Path.Combine(game, "Old") + "\"", out output));
        Assert.Contains("Download successful!", output);
        Assert.Equal("new lib", File.ReadAllText(Path.Combine(game, "lib.dll")));
        Assert.Equal("level", File.ReadAllText(Path.Combine(game, "New_Data", "level0")));
        Assert.False(File.Exists(Path.Combine(game, "Old.exe")) || Directory.Exists(Path.Combine(game, "Old_Data")));
        // game/updater.exe still matches the built updater, not the zip's copy.
        Assert.Equal(File.ReadAllBytes(updater), File.ReadAllBytes(Path.Combine(game, "updater.exe")));
        Assert.True(WaitFor(() => File.Exists(Path.Combine(game, "started"))));
        Assert.Empty(Directory.GetFileSystemEntries(config));
    }

    [Fact]
    public void AFolderWithOtherChangesIsUpdatedButNotStarted()
    {
        // An extra Readme.txt in the zip is enough to stop the new version from being started.
        File.WriteAllText(Path.Combine(dir, "new", "Readme.txt"), "notes");
        File.Delete(zip);
        ZipFile.CreateFromDirectory(Path.Combine(dir, "new"), zip);
        string output;
        Assert.Equal(1, Run(new Uri(zip).AbsoluteUri, "\"" + game + "\"", out output));
        Assert.Contains("Failed to auto start the game", output);
        Assert.True(File.Exists(Path.Combine(game, "New.exe")) && File.Exists(Path.Combine(game, "Old.exe")));
        // Gives a wrongly started process time to write its mark before checking that none exists.
        Thread.Sleep(500);
        Assert.False(File.Exists(Path.Combine(game, "started")));
    }

    [Fact]
    public void AnAddressThatCannotBeFetchedFailsAndCleansUp()
    {
        string output;
        // The missing zip ends with code 255. The old install is kept and the config folder is
        // left empty.
        Assert.Equal(255, Run(new Uri(Path.Combine(dir, "missing.zip")).AbsoluteUri, "\"" + game + "\"", out output));
        Assert.Contains("Error: Updater threw an exception.", output);
        Assert.Empty(Directory.GetFileSystemEntries(config));
        Assert.True(File.Exists(Path.Combine(game, "Old.exe")));
    }

    [Fact]
    public void StartedByHandItSaysItIsForInGameUse()
    {
        string output;
        Assert.Equal(255, Run(new Uri(zip).AbsoluteUri, string.Empty, out output));
        Assert.Contains("meant for ingame use", output);
    }

    [Fact]
    public void TheMenusUpdateButtonStartsTheUpdaterOnTheGameFolder()
    {
        // Set in this process, so the updater that the game starts inherits them.
        Environment.SetEnvironmentVariable("UPDATER_URL", new Uri(zip).AbsoluteUri);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
        // The data path points at Old_Data, which ties the game folder and the old version to what
        // the updater receives.
        Engine.SetPlatform(RuntimePlatform.LinuxPlayer, false, Path.Combine(game, "Old_Data"));
        Host.Load("menu");
        Host.Do("call align updateButton");
        Assert.True(Engine.Quitted);
        Assert.True(WaitFor(() => File.Exists(Path.Combine(game, "started"))));
        Assert.False(Directory.Exists(Path.Combine(game, "Old_Data")));
    }
}
