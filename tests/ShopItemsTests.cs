using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Logic.Farm;
using Logic.Farm.Buildings;
using Logic.Farm.House.Furniture;
using Lorrevia.Utils;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The farm's shop and its item set as a player uses them on a new farm: made from the menu by
// keys (the host's scenes), then the shop, the buildings, decorations, land and house by keys.
class Game : IDisposable
{
    readonly string data = Path.Combine(Path.GetTempPath(), "ShopItemsTests_" + Guid.NewGuid().ToString("N"));
    public readonly List<string> errors = new List<string>();
    public readonly LocalPlayerScript player;
    public readonly FarmData farm;

    public Game()
    {
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", data);
        Engine.Reset();
        Application.logMessageReceived += OnLog;
        Scenes.PrepareWindowsFolders();
        Scenes.Register();
        SceneManager.LoadScene("GameInit");
        // The title (after the first start's graphics tuning), the main menu's new farm, the
        // first template, the farm name's OK.
        foreach (string panel in new[] { "UI/Menu/Title", "UI/Menu/MainMenu", "UI/Menu/FarmTemplate", "UI/Menu/DialogTextInput" })
        {
            Until(() => PanelManager.Instance != null && PanelManager.Instance.CurrentPanel != null && PanelManager.Instance.CurrentPanel.name == panel);
            Engine.Run(0.5f, 0.05f);
            Press(KeyCode.Return);
        }
        Until(() => BaseStageScript.HasInstance && StageScript.Instance.Loaded && StageScript.Instance.LocalPlayer != null);
        Engine.Run(1f, 0.05f);
        player = StageScript.Instance.LocalPlayer;
        farm = StageScript.Instance.FarmData;
    }

    public void Dispose()
    {
        Application.logMessageReceived -= OnLog;
        // Quitting stops the farm's server, so the next test can host one.
        Application.Quit();
        Engine.Step();
        Engine.Reset();
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", null);
        try
        {
            Directory.Delete(data, true);
        }
        catch (IOException)
        {
        }
    }

    static void Until(Func<bool> done)
    {
        for (int i = 0; i < 600 && !done(); i++)
        {
            Engine.Step(0.05f);
        }
    }

    void OnLog(string text, string stack, LogType type)
    {
        if (type == LogType.Exception || type == LogType.Error)
        {
            errors.Add(text + "\n" + stack);
        }
    }

    public void Press(KeyCode key, float then = 0.5f)
    {
        Input.Press(key);
        Engine.Step(0.05f);
        Input.Release(key);
        Engine.Run(then, 0.05f);
    }

    public string Panel => PanelManager.Instance.CurrentPanel.name;

    public string Text(string path) => PanelManager.Instance.CurrentPanel.transform.Find(path).GetComponent<TMP_Text>().text;

    public string Category => Text("CategoryTitle/Text");

    public string Name(string fullId) => Localization.Get(fullId, false);

    // Walking there by keys is the host runs' part; the tests put the player on the chunk's tile.
    public void StandOn(int x, int y)
    {
        player.Controller.SetPosition(GameGlobals.GetTilePosition(new Int2(2, 2), new Int2(x, y), 0), false);
        Engine.Run(0.2f, 0.05f);
    }

    // Tab, PageDown to the item's category, DownArrow to the item (by its shown name), Return.
    public void Buy(string category, string fullId)
    {
        Press(KeyCode.Tab);
        for (int i = 0; i < 12 && Category != Name("Category" + category + "Name"); i++)
        {
            Press(KeyCode.PageDown, 0.35f);
        }
        // From the first item along the two-column grid: right, down, left, down, ...
        KeyCode[] zigzag = { KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.DownArrow };
        for (int i = 0; i < 40 && Text("SelectedName") != Name(fullId); i++)
        {
            Press(zigzag[i % 4], 0.35f);
        }
        Assert.Equal(Name(fullId), Text("SelectedName"));
        Press(KeyCode.Return);
    }

    // Buys the item and places it with Space where the player stands, then drops the selection.
    public void Place(string category, string fullId, int x, int y)
    {
        Buy(category, fullId);
        Place(x, y);
    }

    // The item chosen as the shop's Return chooses it, then placed.
    public void Place(string fullId, int x, int y)
    {
        player.ChangeSelectedItem(ShopManager.GetFarmItem(fullId), true);
        Place(x, y);
    }

    public void Place(int x, int y)
    {
        StandOn(x, y);
        Press(KeyCode.Space, 3f);
        Press(KeyCode.Q);
    }

    // Steps by key presses, one frame down and one up each, as the host's key lines do.
    public void Walk(KeyCode key, int presses)
    {
        for (int i = 0; i < presses; i++)
        {
            Input.Press(key);
            Engine.Step();
            Input.Release(key);
            Engine.Step();
        }
        Engine.Run(0.5f);
    }

    public T Building<T>(string fullId) where T : BaseBuilding => farm.Buildings.OfType<T>().Single(b => b.Definition.FullId == fullId);

    public long Amount(FarmResourceType type) => farm.GetResource(type).Amount;

    // Space on the building, with time to finish the work.
    public void Use(int x, int y)
    {
        StandOn(x, y);
        Press(KeyCode.Space, 3f);
    }
}

// Each test plays in an AppDomain of its own (its own engine and statics, as a new start of the program has).
public class ShopItemsTests
{
    static void Isolated(CrossAppDomainDelegate test)
    {
        AppDomain domain = AppDomain.CreateDomain("Game", null, AppDomain.CurrentDomain.SetupInformation);
        try
        {
            domain.SetData("test", test);
            domain.DoCallBack(Run);
            // The assertions' exceptions don't cross domains; their text does.
            if (domain.GetData("failure") is string failure)
            {
                throw new Xunit.Sdk.XunitException(failure);
            }
        }
        finally
        {
            AppDomain.Unload(domain);
        }
    }

    static void Run()
    {
        try
        {
            ((CrossAppDomainDelegate)AppDomain.CurrentDomain.GetData("test"))();
        }
        catch (Exception e)
        {
            AppDomain.CurrentDomain.SetData("failure", e.ToString());
        }
    }

    [Fact]
    public void ShopPagesThroughCategoriesSortsAndSellsForBills() => Isolated(ShopPagesThroughCategoriesSortsAndSellsForBillsIn);

    static void ShopPagesThroughCategoriesSortsAndSellsForBillsIn()
    {
        using (var g = new Game())
        {
            g.Press(KeyCode.Tab);
            Assert.Equal("UI/Game/Shop", g.Panel);
            Assert.Equal(g.Name("CategoryCropName"), g.Category);
            g.Press(KeyCode.PageDown);
            Assert.Equal(g.Name("CategoryTreeName"), g.Category);
            g.Press(KeyCode.PageUp);
            g.Press(KeyCode.PageUp);
            Assert.Equal(g.Name("CategoryRoadName"), g.Category);
            string sort = g.Text("Sort/Text");
            g.Press(KeyCode.LeftControl);
            Assert.NotEqual(sort, g.Text("Sort/Text"));
            g.Press(KeyCode.Escape);

            // The bell is paid in bills: a new farm's 10 pay for two, the third is refused.
            g.Place("Decoration", "DecorationBell", 22, 10);
            g.Place("Decoration", "DecorationBell", 23, 10);
            Assert.Equal(0, g.farm.Money.Bills);
            g.Buy("Decoration", "DecorationBell");
            Assert.Equal("UI/Menu/Dialog", g.Panel);
            Assert.Equal(2, g.farm.Buildings.Count(b => b.Definition.FullId == "DecorationBell"));
            Assert.Empty(g.errors);
        }
    }

    [Fact]
    public void BuildingsTradeAndUpgradeBySpace() => Isolated(BuildingsTradeAndUpgradeBySpaceIn);

    static void BuildingsTradeAndUpgradeBySpaceIn()
    {
        using (var g = new Game())
        {
            g.farm.EarnMoney(new FarmMoney(200000, 0, 0, 0), null);
            g.Place("BuildingWarehouse", 4, 14);
            for (var type = FarmResourceType.Fruit; type < FarmResourceType.Count; type++)
            {
                if (type != FarmResourceType.GoldNugget)
                {
                    g.farm.EarnResources(new FarmResource(type, 60));
                }
            }
            g.Place("BuildingMarket", 8, 14);
            g.Place("BuildingFeedStore", 12, 14);
            g.Place("BuildingAssayer", 16, 14);
            g.Place("BuildingGoldBuyer", 20, 14);
            g.Place("BuildingBank", 24, 14);
            g.Place("BuildingBeehive", 28, 14);
            g.Place("BuildingWindmill", 32, 14);

            FarmMoney money = g.farm.Money;
            g.Use(8, 14);
            Assert.Equal(money.Coins + 100, g.farm.Money.Coins);
            Assert.Equal(55, g.Amount(FarmResourceType.Vegetable));
            g.Use(12, 14);
            Assert.Equal(65, g.Amount(FarmResourceType.Cereal));
            g.Use(16, 14);
            Assert.Equal(1, g.Amount(FarmResourceType.GoldNugget));
            Assert.Equal(45, g.Amount(FarmResourceType.Vegetable));

            // The gold buyer's list: coins, then bills; the amount panel's Submit sells one nugget.
            money = g.farm.Money;
            g.Use(20, 14);
            Assert.Equal("UI/Game/SellGold", g.Panel);
            g.Press(KeyCode.DownArrow);
            g.Press(KeyCode.Return);
            Assert.Equal("UI/Game/SellGoldAmount", g.Panel);
            g.Press(KeyCode.DownArrow);
            g.Press(KeyCode.Return, 3f);
            Assert.Equal(0, g.Amount(FarmResourceType.GoldNugget));
            Assert.Equal(money.Bills + 10, g.farm.Money.Bills);

            money = g.farm.Money;
            g.Use(24, 14);
            Assert.Equal(money - new FarmMoney(1000, 0, 0, 0) + new FarmMoney(0, 5, 0, 0), g.farm.Money);

            // The beehive gives its honey once its interval has passed.
            g.Use(28, 14);
            Assert.Equal(60, g.Amount(FarmResourceType.Honey));
            g.farm.Tick(600);
            g.Use(28, 14);
            Assert.True(g.Amount(FarmResourceType.Honey) > 60);

            // Windmill and warehouse go up a level for their price in coins and resources.
            var windmill = g.Building<Building>("BuildingWindmill");
            float boost = g.farm.GetBoostFactor(FarmBoostCategories.Crop);
            Assert.True(boost > 1f);
            g.Use(32, 14);
            Assert.Equal(2u, windmill.FarmBoostLevel);
            Assert.True(g.farm.GetBoostFactor(FarmBoostCategories.Crop) > boost);
            long capacity = g.farm.GetResource(FarmResourceType.Egg).MaxValue;
            g.Use(4, 14);
            Assert.Equal(2u, g.Building<Building>("BuildingWarehouse").ExtraStorageLevel);
            Assert.Equal(capacity + GameGlobals.ExtraStoragePerLevel, g.farm.GetResource(FarmResourceType.Egg).MaxValue);
            Assert.Empty(g.errors);
        }
    }

    [Fact]
    public void BuildingsServeThePlayerBySpace() => Isolated(BuildingsServeThePlayerBySpaceIn);

    static void BuildingsServeThePlayerBySpaceIn()
    {
        using (var g = new Game())
        {
            g.Place("BuildingFuelDepot", 24, 8);
            Assert.Equal(0u, g.player.Fuel);
            g.Use(24, 8);
            Assert.Equal(g.player.MaxFuel, g.player.Fuel);

            // The bus stop's map: its own button is chosen; the spawn point's takes the player there.
            g.Place("BuildingBusStop", 30, 4);
            g.Use(30, 4);
            Assert.Equal("UI/Game/Teleport", g.Panel);
            g.Press(KeyCode.LeftArrow);
            g.Press(KeyCode.Return, 1f);
            Assert.Equal(new Int2(20, 9), g.player.CurrentTileId.ChunkTile);

            // A farmhand house comes with a farmhand paid for one interval; Space pays one more,
            // the office pays every farmhand up to four.
            g.Place("BuildingFarmhandHouse", 4, 14);
            var house = g.Building<Building>("BuildingFarmhandHouse");
            Assert.True(house.IsFarmhandPaid);
            Assert.NotNull(house.Farmhand);
            FarmMoney money = g.farm.Money;
            g.Use(4, 14);
            uint interval = house.Definition.InteractionInterval;
            Assert.InRange(house.RemainingTime, 2 * interval - 30, 2 * interval);
            Assert.Equal(money - house.Definition.InteractionMoney, g.farm.Money);
            g.Place("BuildingOffice", 8, 14);
            g.Use(8, 14);
            Assert.InRange(house.RemainingTime, 4 * interval - 30, 4 * interval);

            // The trough beside the chickens' field fills their food with the farm's cereal.
            g.farm.EarnResources(new FarmResource(FarmResourceType.Cereal, 10));
            g.Place("AnimalChicken", 10, 5);
            g.Place("AnimalChicken", 11, 5);
            g.Place("BuildingTrough", 12, 5);
            var chickens = g.farm.AnimalFields.Single().Races.Single();
            uint food = chickens.FoodAvailable;
            g.Use(12, 5);
            Assert.True(chickens.FoodAvailable > food);
            Assert.True(g.Amount(FarmResourceType.Cereal) < 10);
            Assert.Empty(g.errors);
        }
    }

    [Fact]
    public void InteractiveDecorationsAreEditedBySpace() => Isolated(InteractiveDecorationsAreEditedBySpaceIn);

    static void InteractiveDecorationsAreEditedBySpaceIn()
    {
        using (var g = new Game())
        {
            var changes = new List<string>();
            string[] items = { "DecorationSign", "DecorationFlagPole", "DecorationPlanter", "DecorationBall", "DecorationBell", "DecorationGuestBook" };
            for (int i = 0; i < items.Length; i++)
            {
                g.Place(items[i], 4 + 2 * i, 14);
                g.Building<Decoration>(items[i]).OnDataChange += d => changes.Add(d.GetType().Name);
            }

            // The sign shows a harvest item, the flag a flag and the planter a crop, each picked
            // in its panel with Return.
            g.Use(4, 14);
            Assert.Equal("UI/Game/SignEdit", g.Panel);
            g.Press(KeyCode.Return);
            var first = g.Building<Decoration>("DecorationSign").SignContents.Item;
            Assert.NotNull(first);
            // OK (right of the grid, above Back) confirms the grid's selection.
            g.Use(4, 14);
            g.Press(KeyCode.DownArrow);
            g.Press(KeyCode.RightArrow);
            g.Press(KeyCode.UpArrow);
            g.Press(KeyCode.Return);
            Assert.NotEqual(first, g.Building<Decoration>("DecorationSign").SignContents.Item);
            g.Use(6, 14);
            Assert.Equal("UI/Game/FlagEdit", g.Panel);
            g.Press(KeyCode.Return);
            Assert.Equal("FlagGreen", g.Building<Decoration>("DecorationFlagPole").FlagContents.Flag.FullId);
            g.Use(8, 14);
            Assert.Equal("UI/Game/PlanterEdit", g.Panel);
            g.Press(KeyCode.DownArrow);
            g.Press(KeyCode.Return);
            Assert.NotEqual(ShopManager.DEFAULT_CROP, g.Building<Decoration>("DecorationPlanter").PlanterContents.Item.FullId);

            // The ball goes back to its spot, the bell rings.
            var ball = UnityEngine.Object.FindObjectOfType<SoccerBall>();
            ball.transform.localPosition += Vector3.right;
            g.Use(10, 14);
            Assert.Equal(ball.InitialPosition, ball.transform.localPosition);
            g.Use(12, 14);
            Assert.Equal(new[] { "SignData", "SignData", "FlagData", "PlanterData", "BallData", "TriggerData" }, changes);

            // The farm's own guest book opens to read: only visitors sign.
            g.Use(14, 14);
            Assert.Equal("UI/Game/GuestBook", g.Panel);
            Assert.False(PanelManager.Instance.CurrentPanel.transform.Find("Sign").gameObject.activeSelf);
            Assert.Empty(g.errors);
        }
    }

    [Fact]
    public void LandIsBoughtFromTheChunksEdgeAtLevelFour() => Isolated(LandIsBoughtFromTheChunksEdgeAtLevelFourIn);

    static void LandIsBoughtFromTheChunksEdgeAtLevelFourIn()
    {
        using (var g = new Game())
        {
            FarmChunk next = g.farm.GetChunk(new Int2(2, 3));
            Assert.Equal(4, g.farm.Buildings.OfType<InternalBuilding>().Count(b => b.InternalType == InternalBuildingTypes.UnlockChunk && b.TopLeftTile.Chunk == new Int2(2, 2)));
            g.Use(20, 19);
            Assert.Equal("UI/Game/GameHud", g.Panel);
            Assert.False(next.IsUnlocked);

            g.farm.EarnXp(1050, null);
            Assert.Equal(4u, g.farm.Experience.Level);
            long bills = g.farm.Money.Bills;
            g.Use(20, 19);
            Assert.Equal("UI/Menu/DialogStage", g.Panel);
            Assert.EndsWith(" for " + GameGlobals.ChunkPrice(1) + "?", g.Text("Body"));
            g.Press(KeyCode.Return, 3f);
            Assert.True(next.IsUnlocked);
            Assert.Equal(bills - GameGlobals.ChunkPrice(1).Bills, g.farm.Money.Bills);
            Assert.DoesNotContain(g.farm.Buildings.OfType<InternalBuilding>(), b => g.farm.GetChunk(b.TargetChunk).IsUnlocked);
            Assert.Empty(g.errors);
        }
    }

    [Fact]
    public void HouseIsBuiltEnteredFurnishedAndCooks() => Isolated(HouseIsBuiltEnteredFurnishedAndCooksIn);

    static void HouseIsBuiltEnteredFurnishedAndCooksIn()
    {
        using (var g = new Game())
        {
            g.farm.EarnMoney(new FarmMoney(5000, 0, 0, 0), null);
            g.farm.EarnResources(new FarmResource(FarmResourceType.Vegetable, 10));
            g.Place("HouseFarmhouse", 24, 14);
            var house = g.farm.Buildings.OfType<HouseBuilding>().Single();
            Assert.Single(UnityEngine.Object.FindObjectsOfType<HouseBuildingView>());
            // Each construction step is paid with Space and takes its interval.
            for (int step = 0; step < house.Definition.ConstructionSteps; step++)
            {
                g.Use(24, 14);
                g.farm.Tick(house.Definition.ConstructionStepInterval);
            }
            Assert.True(house.IsComplete);
            g.Use(24, 14);
            Assert.True(g.player.IsInHouse);

            // In at the exit door; a step ahead is the table, where a lamp stands.
            g.Walk(KeyCode.W, 40);
            g.Buy("Appliances", "Lamp");
            g.Press(KeyCode.Space, 3f);
            g.Press(KeyCode.Q);
            var table = house.HouseData.Furniture.OfType<HouseDecoration>().Single(f => f.Definition.IsSurface);
            Assert.Contains(table.ApplianceSlots, a => a != null && a.Definition.FullId == "Lamp");

            // The room's walls in brick, paid after the purchase dialog's Yes.
            FarmMoney money = g.farm.Money;
            FarmMoney price = g.farm.GetPrice(ShopManager.GetHouseMaterial<HouseRoomMaterialDefinition>("WallBrick"));
            g.Buy("Walls", "WallBrick");
            Assert.Equal("UI/Menu/Dialog", g.Panel);
            Assert.EndsWith(" for " + price + "?", g.Text("Body"));
            g.Press(KeyCode.Return);
            Assert.Equal("WallBrick", house.HouseData.GetRoom(0).Wall.FullId);
            Assert.Equal(money - price, g.farm.Money);

            // A stove to the right; Space on it picks a recipe, which cooks in its interval.
            g.Walk(KeyCode.D, 90);
            g.Buy("Tools", "Stove");
            g.Press(KeyCode.Space, 3f);
            g.Press(KeyCode.Q);
            var stove = house.HouseData.Furniture.OfType<HouseTool>().Single();
            g.Press(KeyCode.Space);
            Assert.Equal("UI/Game/RecipeSelect", g.Panel);
            g.Press(KeyCode.Return, 5f);
            Assert.Equal("Salad", stove.CurrentRecipe.FullId);
            Assert.Equal(8, g.Amount(FarmResourceType.Vegetable));
            g.farm.Tick(stove.CurrentRecipe.InteractionInterval);
            money = g.farm.Money;
            g.Press(KeyCode.Space, 3f);
            Assert.Null(stove.CurrentRecipe);
            Assert.True(g.farm.Money.Coins > money.Coins);
            Assert.Empty(g.errors);
        }
    }

    [Fact]
    public void FieldItemsRoadAndFenceArePlacedBySpaceAndTheFenceIsJumped() => Isolated(FieldItemsRoadAndFenceArePlacedBySpaceAndTheFenceIsJumpedIn);

    static void FieldItemsRoadAndFenceArePlacedBySpaceAndTheFenceIsJumpedIn()
    {
        using (var g = new Game())
        {
            FarmChunk chunk = g.farm.GetChunk(new Int2(2, 2));
            string Item(int x, int y) => chunk.GetTile(new Int2(x, y)).Contents?.ShopItemDefinition.FullId;

            // Wheat on the start field's plowed ground, the rest on grass.
            g.Place("CropWheat", 3, 2);
            g.Place("FlowerSunflower", 22, 8);
            g.Place("TreeApple", 24, 8);
            g.Place("AnimalChicken", 26, 8);
            g.Place("AnimalChicken", 27, 8);
            g.Place("RoadDirtRoad", 22, 12);
            Assert.Equal("CropWheat", Item(3, 2));
            Assert.Equal("FlowerSunflower", Item(22, 8));
            Assert.Equal("TreeApple", Item(24, 8));
            Assert.Equal(2, g.farm.AnimalFields.Single().Tiles.Count);
            Assert.Equal("RoadDirtRoad", Item(22, 12));

            // The fish pond waits for level 2.
            g.Place("PondFishPond", 30, 8);
            Assert.Empty(g.farm.Ponds);
            g.farm.EarnXp(250, null);
            g.Place("PondFishPond", 30, 8);
            Assert.Single(g.farm.Ponds);

            // A fence goes on the edge the player faces; its view has its collider.
            g.Place("FenceWoodFence", 24, 12);
            Assert.Single(chunk.Fences.Cast<FarmFence>().Where(f => f != null));
            Assert.NotNull(UnityEngine.Object.FindObjectOfType<FarmFenceView>().Collider);

            // The fence stands on the left edge of (24,12). From the right edge of (23,12) walking
            // along it does not jump; walking into it jumps it to (24,12).
            Int2 Tile()
            {
                chunk.GetPosInCell(g.player.transform.position, out Int2 tile);
                return tile;
            }
            Assert.NotNull(chunk.GetFence(new Int2(24, 12), FenceOrientation.Vertical));
            g.player.Controller.SetPosition(GameGlobals.GetTilePosition(new Int2(2, 2), new Int2(23, 12), 0) + new Vector3(0.5f, 0, 0), false);
            g.Walk(KeyCode.W, 5);
            Assert.Equal(new Int2(23, 12), Tile());
            g.Walk(KeyCode.D, 5);
            Assert.Equal(new Int2(24, 12), Tile());

            // A turn given to a picked item (F) and dropped (Q) does not keep F from moving the fence faced.
            g.Place("FenceWoodFence", 23, 14);
            g.player.ChangeSelectedItem(ShopManager.GetFarmItem("FenceWoodFence"), true);
            g.Press(KeyCode.F);
            g.Press(KeyCode.Q);
            g.Press(KeyCode.F);
            Assert.Equal(LocalPlayerScript.ControlStates.Moving, g.player.ControlState);

            // Chickens on both sides of a fence are two fields; the fence recycled, they are one.
            FarmTileId fenced = new FarmTileId(new Int2(2, 2), new Int2(28, 8));
            Assert.True(g.farm.PlaceFence(ShopManager.GetFarmItem<FenceDefinition>("FenceWoodFence"), fenced, Border.Left, false, out _));
            g.Place("AnimalChicken", 28, 8);
            Assert.Equal(2, g.farm.AnimalFields.Count);
            g.farm.GetFence(fenced, Border.Left).Recycle(g.player);
            Assert.Equal(3, g.farm.AnimalFields.Single().Tiles.Count);
            Assert.Empty(g.errors);
        }
    }
}
