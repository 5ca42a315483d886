/*
 * Two start-up checks, each with a fresh temporary data folder so no earlier save or settings
 * apply. One loads the boot scene in-process, starts dedicated hosting, and checks that the farm
 * is served, saved when made, ticked, autosaved and stopped by quitting. The other launches the
 * host program as a child process and collects the frame rates it prints until the title panel
 * appears.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Logic.Mode;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.SceneManagement;
using Xunit;

public class StartTests
{
    [Fact]
    public void DedicatedStartHostsItsFarmAndAutosavesIt()
    {
        var data = Path.Combine(Path.GetTempPath(), "dedicated-" + Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
        try
        {
            Engine.Reset();
            Scenes.PrepareWindowsFolders();
            Scenes.Register();
            SceneManager.LoadScene("GameInit");
            Engine.Step();
            // As "-dedicated" on the command line does; the slot stays 0 without "-slot".
            GameInit.Instance.StartDedicated();

            // Ten seconds in 0.1 s steps (100 steps) gives the farm time to load and the server
            // time to start.
            Engine.Run(10f, 0.1f);
            Assert.True(StageScript.Instance.Loaded);
            Assert.True(NetworkServer.active);
            var farm = StageScript.Instance.FarmData;
            Assert.Equal(PlayMode.Public, FarmManager.Instance.Farms.Single(f => f.Slot == 0).PlayMode);
            // A new farm is saved as soon as it is made.
            var save = new FileInfo(Directory.GetFiles(data, FarmManager.GetSlotPath(0, false), SearchOption.AllDirectories).Single());
            DateTime firstSave = save.LastWriteTimeUtc;

            // The farm ticks once a second and saves every 60 s.
            uint ticks = farm.WorldTicks;
            Engine.Run(60f, 0.1f);
            // Sixty seconds at one tick a second is about 60 ticks; the 55–65 range allows for
            // where the steps fall.
            Assert.InRange(farm.WorldTicks - ticks, 55u, 65u);
            save.Refresh();
            Assert.True(save.LastWriteTimeUtc > firstSave);

            Application.Quit();
            Engine.Step();
            Assert.False(NetworkServer.active);
        }
        finally
        {
            Engine.Reset();
            Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
        }
    }

    [Fact]
    public void FirstStartMeasuresTheRealFrameRate()
    {
        var data = Path.Combine(Path.GetTempPath(), "autoconfig-" + Guid.NewGuid().ToString("N"));
        var start = new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Host.exe") + "\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true };
        start.EnvironmentVariables["UNITY_PERSISTENT_DATA_PATH"] = data;
        start.EnvironmentVariables.Remove("AppData");
        var rates = new List<float>();
        using (var host = Process.Start(start))
        {
            string line;
            // Reading ends at the title panel's line or when the host closes its output.
            while ((line = host.StandardOutput.ReadLine()) != null && !line.Contains("UI/Menu/Title"))
                if (line.StartsWith("Measured FPS: "))
                    rates.Add(float.Parse(line.Substring(14, line.IndexOf('(') - 14)));
            host.StandardInput.WriteLine("quit");
            host.WaitForExit(10000);
        }
        Directory.Delete(data, true);
        // The loop keeps to the target frame rate that the game sets while VSync is off, not the display's 60 Hz.
        Assert.NotEmpty(rates);
        // A reading of 59.5 would not count, but 58.9 would.
        Assert.Contains(rates, r => Math.Abs(r - 60f) > 1f);
    }
}
