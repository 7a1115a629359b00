/*
 * Tests what StartOfRound.Start changes through the plugin: scrap ranges, interior sizes, scrap
 * and enemy tables, flow rarities, tile sizes, turret curves and store items. Every moon comes
 * from World.NewMoon, so an untouched moon reads 5..9 scrap, size 1 and rarity 10. A moon named
 * CompanyBuildingLevel serves as the unknown one that must stay unchanged.
 */
using System.Linq;
using DunGen.Graph;
using UnityEngine;
using Xunit;
using static World;

[Collection("Plugin")]
public class RoundStartTests
{
    /// <summary>
    /// Single throws if the moon lists the item twice or not at all, so a missing or duplicated
    /// entry fails the test.
    /// </summary>
    static int Rarity(SelectableLevel moon, string item) => moon.spawnableScrap.Single(entry => entry.spawnableItem.name == item).rarity;

    [Fact]
    public void KnownMoonGetsItsScrapTableAndAnUnknownMoonIsUntouched()
    {
        Item cog = NewItem("Cog1"), bell = NewItem("Bell");
        SelectableLevel march = NewMoon("MarchLevel", cog), unknown = NewMoon("CompanyBuildingLevel", cog);
        using World world = new World(march, unknown);
        // Bell is on no moon; March gets it from allItemsList at rarity 40.
        world.Round.allItemsList.itemsList.AddRange(new[] { cog, bell });

        world.Round.Start();

        // March's 5..9 and size 1 become 16..21 and 1.8, and the cog's rarity of 10 becomes 25.
        Assert.Equal((16, 21, 1.8f), (march.minScrap, march.maxScrap, march.factorySizeMultiplier));
        Assert.Equal(25, Rarity(march, "Cog1"));
        Assert.Equal(40, Rarity(march, "Bell"));
        Assert.Equal(2, march.spawnableScrap.Count); // BottleBin, MoldPan and the rest have no item
        Assert.Equal((5, 9, 1f), (unknown.minScrap, unknown.maxScrap, unknown.factorySizeMultiplier));
        Assert.Equal(10, Rarity(unknown, "Cog1"));
        Assert.Single(unknown.spawnableScrap);
    }

    [Fact]
    public void SnowyMoonWithAScrapTableGetsMoreGiftBoxesButArtificeDoesNot()
    {
        SelectableLevel assurance = NewMoon("AssuranceLevel", NewItem("GiftBox"));
        SelectableLevel artifice = NewMoon("ArtificeLevel", NewItem("GiftBox"));
        assurance.levelIncludesSnowFootprints = artifice.levelIncludesSnowFootprints = true;
        using World world = new World(assurance, artifice);

        world.Round.Start();

        // Assurance's rarity of 10 becomes 40; Artifice is snowy too but keeps 10.
        Assert.Equal(40, Rarity(assurance, "GiftBox"));
        Assert.Equal(10, Rarity(artifice, "GiftBox"));
    }

    [Fact]
    public void MoonEnemiesChangeOrJoinTheListTheirFlagsName()
    {
        EnemyType blob = NewEnemy("Blob"), jester = NewEnemy("Jester"), butler = NewEnemy("Butler");
        EnemyType giant = NewEnemy("ForestGiant", outside: true), ghost = NewEnemy("DressGirl", daytime: true, outside: true);
        SelectableLevel dine = NewMoon("DineLevel"), unknown = NewMoon("CompanyBuildingLevel");
        dine.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = blob, rarity = 50 });
        using World world = new World(dine, unknown);
        SelectableLevel test = world.Menu.testAllEnemiesLevel;
        foreach(EnemyType enemy in new[] { blob, jester, butler })
            test.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = enemy });
        test.OutsideEnemies.Add(new SpawnableEnemyWithRarity { enemyType = giant });
        test.DaytimeEnemies.Add(new SpawnableEnemyWithRarity { enemyType = ghost });

        world.Round.Start();

        // The existing Blob entry keeps its place and drops from 50 to 3, and Jester and Butler
        // join after it from the test level's list.
        Assert.Equal(new[] { (blob, 3), (jester, 5), (butler, 14) }, dine.Enemies.Select(entry => (entry.enemyType, entry.rarity)));
        Assert.Equal(new[] { (giant, 28) }, dine.OutsideEnemies.Select(entry => (entry.enemyType, entry.rarity)));
        // DressGirl carries both flags yet lands only in the daytime list.
        Assert.Equal(new[] { (ghost, 3) }, dine.DaytimeEnemies.Select(entry => (entry.enemyType, entry.rarity)));
        // Round start also gives Butler an increasedChanceInterior of 1.
        Assert.Equal(1, butler.increasedChanceInterior);
        Assert.Empty(unknown.Enemies.Concat(unknown.OutsideEnemies).Concat(unknown.DaytimeEnemies));
    }

    [Fact]
    public void InteriorRarityFollowsTheFlowItsIdPointsAt()
    {
        SelectableLevel artifice = NewMoon("ArtificeLevel"), unknown = NewMoon("CompanyBuildingLevel");
        artifice.dungeonFlowTypes = new[] { new IntWithRarity { id = 1, rarity = 5 }, new IntWithRarity { id = 2, rarity = 5 }, new IntWithRarity { id = 0, rarity = 5 } };
        unknown.dungeonFlowTypes = new[] { new IntWithRarity { id = 1, rarity = 5 } };
        using World world = new World(artifice, unknown);
        // Index 0 is Level3Flow, index 1 is Level1Flow and index 2 is Level2Flow.
        world.RoundManager.dungeonFlowTypes = new[] { "Level3Flow", "Level1Flow", "Level2Flow" }
            .Select(flow => new IndoorMapType { dungeonFlow = new DungeonFlow { name = flow }, MapTileSize = 1f }).ToArray();

        world.Round.Start();

        // Ids 1, 2 and 0 point at Level1Flow, Level2Flow and Level3Flow, which get 94, 300 and an
        // unchanged 5.
        Assert.Equal(new[] { 94, 300, 5 }, artifice.dungeonFlowTypes.Select(flowType => flowType.rarity));
        Assert.Equal(5, unknown.dungeonFlowTypes[0].rarity);
        // Level3Flow's tile size changes from 1 to 1.111111, while Level1Flow's stays 1.
        Assert.Equal(1.111111f, world.RoundManager.dungeonFlowTypes[0].MapTileSize);
        Assert.Equal(1f, world.RoundManager.dungeonFlowTypes[1].MapTileSize);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void ArtificeTurretsTakeLiquidationsCurveInEitherOrder(bool liquidationFirst)
    {
        SelectableLevel artifice = NewMoon("ArtificeLevel"), liquidation = NewMoon("LiquidationLevel");
        foreach(SelectableLevel moon in new[] { artifice, liquidation })
            moon.spawnableMapObjects = new[] { new SpawnableMapObject { prefabToSpawn = new GameObject("TurretContainer"), numberToSpawn = new AnimationCurve() } };
        using World world = liquidationFirst ? new World(liquidation, artifice) : new World(artifice, liquidation);

        world.Round.Start();

        // Same reference: Artifice ends up holding Liquidation's curve object itself.
        Assert.Same(liquidation.spawnableMapObjects[0].numberToSpawn, artifice.spawnableMapObjects[0].numberToSpawn);
    }

    [Fact]
    public void StoreItemsGetNewBatteryAndPrices()
    {
        using World world = new World();
        Item[] items = new[] { "Jetpack", "ZapGun", "StunGrenade", "RadarBooster" }.Select(NewItem).ToArray();
        world.Round.allItemsList.itemsList.AddRange(items);

        world.Round.Start();

        Assert.Equal(40f, items[0].batteryUsage);
        // The credits are those of ZapGun, StunGrenade and RadarBooster, in that order.
        Assert.Equal(new[] { 200, 40, 50 }, items.Skip(1).Select(item => item.creditsWorth));
    }
}
