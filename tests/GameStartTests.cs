/*
 * Runs the built Start.dll twice as separate dotnet processes in one fresh temporary working
 * directory and checks the combined output of each run. The first run must report a fresh save and
 * the second must load the files the first one wrote. Both runs must initialize, load config,
 * start, save, print no exception text and exit with code 0. The directory is deleted in the
 * finally block whatever the outcome.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

[Collection("Game")]
public class GameStartTests
{
    [Fact]
    public void StartRunTwiceLoadsWhatTheFirstRunSaved()
    {
        var dir = Path.Combine(Path.GetTempPath(), "game-start-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            // Both runs use the same directory, and `first` is evaluated before `second`, so the
            // second run finds the save the first one left behind.
            string first = RunStart(dir), second = RunStart(dir);
            Assert.Contains("SaveGameService: fresh save loaded", first);
            Assert.Contains("SaveGameService: saved files loaded", second);
            foreach (var log in new[] { first, second })
            {
                Assert.Contains("Game: singletons initialized", log);
                Assert.Contains("ConfigAndDateLoader:", log);
                Assert.Contains("Start: ", log);
                Assert.Contains("SaveGameService: saved to", log);
                Assert.DoesNotContain("Exception", log);
            }
            // The save written by the runs lives under "persistent" inside the working directory,
            // which shows the game resolves its save path from that directory.
            Assert.True(File.Exists(Path.Combine(dir, "persistent", "save_server.json")));
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    private static string RunStart(string workingDirectory)
    {
        var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Start.dll"))
        {
            WorkingDirectory = workingDirectory,
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        };
        using (var process = Process.Start(info))
        {
            // Stderr is read in the background while stdout is read to the end, so neither
            // redirected pipe can fill up and stall the child process.
            var stderr = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            Assert.Equal(0, process.ExitCode);
            return output + stderr.Result;
        }
    }
}
