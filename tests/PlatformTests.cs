/*
 * Saves game config through the Steam platform interface into player one's folder under the
 * persistent data path, then checks that a new load reads the changed values back. The constructor
 * and Dispose both clear the config instance and end all tasks, so a test does not see state left
 * by another.
 */
using System;
using System.IO;
using Config;
using Lorrevia;
using Lorrevia.Game;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Tasks;
using Xunit;

public class PlatformTests : IDisposable
{
    private readonly string folder = Path.Combine(Path.GetTempPath(), "PlatformTests_" + Guid.NewGuid().ToString("N"));

    public PlatformTests()
    {
        GameConfig.ClearInstance();
        TaskManager.Instance.EndAllTasks(null);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        SteamPlatformInterface.Init(null, 0);
    }

    public void Dispose()
    {
        GameConfig.ClearInstance();
        TaskManager.Instance.EndAllTasks(null);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
        // The folder only exists if something was written to it.
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    // As DedicatedServerScript does: init for the player, then wait frames until loaded.
    private static void LoadConfig()
    {
        // Asserting right after the bounded loop means a load that needs more than 10 updates
        // fails here rather than in a later check.
        GameConfig.InitInstance(PlatformInterface.Instance.GetGamer(PlayerIndex.One).PlayerIndex);
        for (int frame = 0; frame < 10 && !GameConfig.Initialized; frame++)
        {
            PlatformInterface.Instance.Update();
        }
        Assert.True(GameConfig.Initialized);
    }

    [Fact]
    public void GameConfigSavesToPlayerOnesFileAndLoadsBack()
    {
        LoadConfig();
        // The defaults (4 and false) are checked first, so the later 2.5, true and 0.25 can only
        // come from the saved file.
        Assert.Equal(4f, GameConfig.GameConfigSection.MouseSensitivity);
        Assert.False(GameConfig.GameConfigSection.InvertY);

        GameConfig.GameConfigSection.MouseSensitivity = 2.5f;
        GameConfig.GameConfigSection.InvertY = true;
        GameConfig.SoundConfig.MusicVolume = 0.25f;
        // Clearing the instance and then running one update writes the file to
        // folder/UniqueId/config.xml.
        GameConfig.ClearInstance();
        PlatformInterface.Instance.Update();

        string file = Path.Combine(folder, PlatformInterface.Instance.GetGamer(PlayerIndex.One).UniqueId, "config.xml");
        Assert.Contains("<InvertY>True</InvertY>", File.ReadAllText(file));

        LoadConfig();
        Assert.Equal(2.5f, GameConfig.GameConfigSection.MouseSensitivity);
        Assert.True(GameConfig.GameConfigSection.InvertY);
        Assert.Equal(0.25f, GameConfig.SoundConfig.MusicVolume);
    }
}
