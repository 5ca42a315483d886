using System;
using System.IO;
using System.Text;
using Logic.Farm;
using Logic.Mode;
using Lorrevia;
using Lorrevia.Game.Steam;
using Lorrevia.Game.Tasks;
using Lorrevia.Utils;
using UnityEngine;
using Xunit;

public class FarmTests : IDisposable
{
    // A new local farm asks the game's init whether the player may go online; this one stands in
    // for the scene's GameInit without its start-up.
    private class TestGameInit : BaseGameInit
    {
        public override string GameName => "FarmTests";

        public override int SteamAppId => 0;

        public override bool UseUGC => false;

        protected override void Awake()
        {
            instance = this;
        }

        public static void Clear()
        {
            instance = null;
        }
    }

    private readonly string folder = Path.Combine(Path.GetTempPath(), "FarmTests_" + Guid.NewGuid().ToString("N"));
    private readonly GameObject init = new GameObject("GameInit");

    public FarmTests()
    {
        TaskManager.Instance.EndAllTasks(null);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", folder);
        SteamPlatformInterface.Init(null, 0);
        ShopManager.RefreshCollection();
        init.AddComponent<TestGameInit>();
        // The signed-in player's config (new farms read the Tutorial setting).
        Config.GameConfig.InitInstance(PlayerIndex.One);
        RunStorage();
    }

    public void Dispose()
    {
        TestGameInit.Clear();
        Config.GameConfig.ClearInstance();
        UnityEngine.Object.DestroyImmediate(init);
        TaskManager.Instance.EndAllTasks(null);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
        if (Directory.Exists(folder))
        {
            Directory.Delete(folder, true);
        }
    }

    // Storage work runs at the platform's next update; this runs it all now.
    private static void RunStorage()
    {
        TaskManager.Instance.EndAllTasks(null);
    }

    private static FarmData LoadFarm(LocalFarmHeader header)
    {
        bool loaded = false;
        FarmData farm = header.LoadFarm((f, success) => loaded = success);
        RunStorage();
        Assert.True(loaded);
        return farm;
    }

    // Every chunk (kind, unlock) and every tile that is not bare grass (floor, contents).
    private static string Tiles(FarmData farm)
    {
        StringBuilder sb = new StringBuilder();
        foreach (FarmChunk chunk in farm.Chunks)
        {
            sb.Append(chunk.ChunkPosition.x).Append(chunk.ChunkPosition.y).Append(chunk.Definition.Id).Append(chunk.IsUnlocked).Append('|');
            foreach (FarmTile tile in chunk.Tiles)
            {
                if (tile != null && (!tile.IsEmpty || tile.Floor != FarmTileState.Grass))
                {
                    sb.Append(tile.TileId).Append(tile.Floor).Append(tile.Contents?.ShopItemDefinition.FullId).Append(';');
                }
            }
        }
        return sb.ToString();
    }

    [Fact]
    public void CropGrowsIsHarvestedAndTheFarmLoadsBackTheSame()
    {
        FarmManager.Initialize(PlayerIndex.One);
        RunStorage();
        Assert.True(FarmManager.Instance.CreateFarm("Test farm", ShopManager.GetDefaultFarmStyle(), out LocalFarmHeader header));
        RunStorage();
        FarmData farm = LoadFarm(header);
        CropDefinition crop = ShopManager.GetDefaultCrop();
        FarmTile tile = farm.DefaultChunk.GetTile(new Int2(2, 2));
        FarmMoney start = farm.Money;

        // The start chunk is the only one bought, and its field comes plowed.
        Assert.Equal(1u, farm.UnlockedChunks);
        Assert.Equal(FarmTileState.Plow, tile.Floor);
        Assert.True(farm.Work(null, true, tile, WorkType.Place, out _, crop));
        Assert.Equal(start - crop.Price, farm.Money);

        // Not ripe before its grow time has passed.
        farm.Tick(crop.GrowTime / 4);
        Assert.False(farm.Work(null, true, tile, WorkType.Harvest, out _));
        farm.Tick(crop.GrowTime);
        FarmMoney ripe = farm.Money;
        Assert.True(farm.Work(null, true, tile, WorkType.Harvest, out _));
        Assert.True(tile.IsEmpty);
        Assert.True(farm.Money.CompareTo(ripe) > 0);

        // A second crop is still growing when the farm is saved.
        Assert.True(farm.Work(null, true, farm.DefaultChunk.GetTile(new Int2(3, 2)), WorkType.Place, out _, crop));
        Assert.Equal(FarmData.SaveError.None, farm.Save(false));
        RunStorage();

        FarmData loaded = LoadFarm(header);
        Assert.Equal(farm.Money, loaded.Money);
        Assert.Equal(Tiles(farm), Tiles(loaded));

        // The binary form (sent to players who join) reads back in the same order.
        FarmData copy = FarmData.FromBinary(new MemoryStream(farm.ToBinary()));
        Assert.Equal(farm.Money, copy.Money);
        Assert.Equal(Tiles(farm), Tiles(copy));
    }

    // A farm of the style, loaded from its save: what one harvest of the default crop pays and its
    // share of the level's experience.
    private static FarmData Harvested(FarmStyleDefinition style, out FarmMoney pay)
    {
        Assert.True(FarmManager.Instance.CreateFarm(style.Id, style, out LocalFarmHeader header));
        RunStorage();
        FarmData farm = LoadFarm(header);
        CropDefinition crop = ShopManager.GetDefaultCrop();
        FarmTile tile = farm.DefaultChunk.GetTile(new Int2(2, 2));
        farm.Work(null, true, tile, WorkType.Place, out _, crop);
        farm.Tick(crop.GrowTime * 2);
        FarmMoney before = farm.Money;
        Assert.True(farm.Work(null, true, tile, WorkType.Harvest, out _));
        pay = farm.Money - before;
        return farm;
    }

    [Fact]
    public void HardStyleIsTheSecondTemplateAndItsHarvestPaysLessAndCountsLessOfALevel()
    {
        FarmManager.Initialize(PlayerIndex.One);
        RunStorage();
        FarmData normal = Harvested(ShopManager.FarmStyleList[0], out FarmMoney normalPay);
        FarmData hard = Harvested(ShopManager.FarmStyleList[1], out FarmMoney hardPay);
        Assert.True(hard.FarmStyle.HardMode);
        // The factor is on the harvest's gain over the seed and plowing.
        FarmMoney cost = ShopManager.GetDefaultCrop().Price + GameGlobals.PlowPrice;
        Assert.Equal((normalPay - cost) * GameGlobals.HardModeMoneyMultiplier, hardPay - cost);
        Assert.Equal(normal.Experience.Progress / GameGlobals.HardModeExperienceFactor, hard.Experience.Progress, 3);
    }
}
