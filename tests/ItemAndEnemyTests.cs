/*
 * Tests the plugin's changes to item values, the nutcracker's gun, the TZP drain, interior length
 * and the bracken's evasion. Each test runs in a World whose round uses map seed 1234. Expected
 * rolls are rebuilt with System.Random from the same seed and bounds. Items get their stock value
 * before Start runs, because the hooks decide on the value they find there. The Plugin collection
 * makes these tests run one at a time with the other test classes, which share the process-wide
 * patches.
 */
using System.Linq;
using DunGen;
using UnityEngine;
using Xunit;
using static World;

[Collection("Plugin")]
public class ItemAndEnemyTests
{
    /// <summary>
    /// Spawns through World.Spawn, so Awake runs, then sets scrapValue before calling Start,
    /// because the hooked Start reads the value it finds.
    /// </summary>
    static T Spawn<T>(int scrapValue) where T : GrabbableObject, new()
    {
        T item = World.Spawn<T>();
        item.scrapValue = scrapValue;
        item.Start();
        return item;
    }

    [Fact]
    public void ChallengeMoonKeepsStockSettingsYetTheLeverIsFound()
    {
        // Starts a round in a world that is disposed before this one is built. The last assertion
        // shows that the apparatus still goes by this world's pulled lever.
        using(World unpulled = new World())
            unpulled.Round.Start();
        SelectableLevel artifice = NewMoon("ArtificeLevel");
        Item jetpack = NewItem("Jetpack");
        using World world = new World(artifice);
        // A challenge file leaves everything stock: scrap range, battery, apparatus, knife, gun
        // and interior length are all checked below.
        world.Round.isChallengeFile = true;
        world.Round.allItemsList.itemsList.Add(jetpack);
        world.Round.currentLevel = artifice;
        world.RoundManager.currentDungeonType = 4;

        world.Round.Start();
        world.Lever.leverHasBeenPulled = true;
        NutcrackerEnemyAI nutcracker = World.Spawn<NutcrackerEnemyAI>();
        nutcracker.GrabGun(Spawn<ShotgunItem>(60));
        nutcracker.InitializeNutcrackerValuesClientRpc(7);
        RuntimeDungeon dungeon = World.Spawn<RuntimeDungeon>();
        dungeon.Generate();

        Assert.Equal((5, 9, 1f), (artifice.minScrap, artifice.maxScrap, artifice.factorySizeMultiplier));
        Assert.Equal(0f, jetpack.batteryUsage);
        Assert.Equal(80, Spawn<LungProp>(80).scrapValue);
        Assert.Equal(5, Spawn<KnifeItem>(5).scrapValue);
        Assert.Equal(60, nutcracker.gun.scrapValue);
        Assert.Equal(1f, dungeon.Generator.LengthMultiplier);
        // Once the file is no longer a challenge, the same pulled lever makes the apparatus roll
        // from seed 1234.
        world.Round.isChallengeFile = false;
        Assert.Equal(new System.Random(1234).Next(40, 120), Spawn<LungProp>(80).scrapValue);
    }

    [Fact]
    public void NutcrackerGunGetsTheSameSeededValueOnHostAndClient()
    {
        using World world = new World();
        NutcrackerEnemyAI host = World.Spawn<NutcrackerEnemyAI>(), client = World.Spawn<NutcrackerEnemyAI>();
        host.IsServer = true;
        foreach(NutcrackerEnemyAI nutcracker in new[] { host, client })
        {
            // The gun is set before the seed arrives, the reverse of the order in the next test.
            nutcracker.gun = Spawn<ShotgunItem>(60);
            nutcracker.InitializeNutcrackerValuesClientRpc(777);
        }

        Assert.Equal(new System.Random(777).Next(25, 90), host.gun.scrapValue);
        Assert.Equal(host.gun.scrapValue, client.gun.scrapValue);
        // Next's upper bound is exclusive, so the value lies in 25..89.
        Assert.InRange(client.gun.scrapValue, 25, 89);
    }

    [Fact]
    public void GrabGunRerollsOnlyAStockGunOnAClient()
    {
        using World world = new World();
        // Each tuple is (IsServer, starting gun value). Only the client's gun at the stock 60 is
        // rerolled; the server's 60 and the client's 70 stay as they are.
        int[] values = new[] { (false, 60), (true, 60), (false, 70) }.Select(((bool server, int value) gun) =>
        {
            NutcrackerEnemyAI nutcracker = World.Spawn<NutcrackerEnemyAI>();
            nutcracker.IsServer = gun.server;
            nutcracker.InitializeNutcrackerValuesClientRpc(777);
            nutcracker.GrabGun(Spawn<ShotgunItem>(gun.value));
            return nutcracker.gun.scrapValue;
        }).ToArray();

        Assert.Equal(new[] { new System.Random(777).Next(25, 90), 60, 70 }, values);
    }

    [Fact]
    public void ApparatusAfterTheLeverGetsTheMapSeedsValue()
    {
        using World world = new World();
        world.Round.Start();
        Assert.Equal(80, Spawn<LungProp>(80).scrapValue);

        world.Lever.leverHasBeenPulled = true;

        Assert.Equal(new System.Random(1234).Next(40, 120), Spawn<LungProp>(80).scrapValue);
        // Only the stock 80 is rerolled.
        Assert.Equal(95, Spawn<LungProp>(95).scrapValue);
    }

    [Fact]
    public void KnifeAfterTheLeverGetsItsValueFromSeedAndNetworkId()
    {
        using World world = new World();
        world.RoundManager.scrapValueMultiplier = 0.5f;
        world.Round.Start();
        Assert.Equal(5, Spawn<KnifeItem>(5).scrapValue);

        world.Lever.leverHasBeenPulled = true;
        KnifeItem knife = World.Spawn<KnifeItem>();
        knife.NetworkObjectId = 42;
        knife.Start();

        // The seed is the map seed plus the network id, 1234 + 42 = 1276. The roll is scaled and
        // then truncated, so a roll of 151 at 0.5 gives 75.
        Assert.Equal((int)(new System.Random(1234 + 42).Next(70, 210) * 0.5f), knife.scrapValue);
    }

    [Fact]
    public void TzpDrainsAsA24SecondCharge()
    {
        LoadPlugin();
        TetraChemicalItem tzp = World.Spawn<TetraChemicalItem>();
        tzp.isBeingUsed = true;

        tzp.Update();

        // The stock drain is deltaTime / 22 per frame. At 0.02 s one frame leaves 1 - 0.02 / 24,
        // about 0.999167, compared to six decimal places.
        Assert.Equal(1f - Time.deltaTime / 24f, tzp.charge, 6);
    }

    [Theory]
    [InlineData("ArtificeLevel", 4, 0.9f)]
    [InlineData("DineLevel", 4, 0.923077f)]
    [InlineData("ArtificeLevel", 3, 1f)]
    [InlineData("MarchLevel", 4, 1f)]
    public void DungeonTypeFourGeneratesShorterOnArtificeAndDine(string moon, int dungeonType, float lengthMultiplier)
    {
        // Dine is the seventh moon, as in the game's list.
        string[] moons = { "ArtificeLevel", "MarchLevel", "Moon2", "Moon3", "Moon4", "Moon5", "DineLevel" };
        using World world = new World(moons.Select(name => NewMoon(name)).ToArray());
        world.Round.currentLevel = world.Round.levels.Single(level => level.name == moon);
        world.RoundManager.currentDungeonType = dungeonType;
        RuntimeDungeon dungeon = World.Spawn<RuntimeDungeon>();

        dungeon.Generate();

        // The floats are compared exactly, so each expected value must equal the multiplier as
        // stored.
        Assert.Equal(lengthMultiplier, dungeon.Generator.LengthMultiplier);
    }

    /// <summary>
    /// The one node lies 20 units from the origin, so the choice records 20. Start runs before the
    /// choice, as the engine would call it first.
    /// </summary>
    static FlowermanAI BrackenWithANode20Away()
    {
        FlowermanAI bracken = World.Spawn<FlowermanAI>();
        GameObject node = new GameObject("AINode");
        node.transform.position = new Vector3(20f, 0f, 0f);
        bracken.allAINodes = new[] { node };
        bracken.Start();
        bracken.ChooseFarthestNodeFromPosition(default);
        return bracken;
    }

    [Fact]
    public void BrackenAvoidsWithTheDistanceRecordedWhenItChoseTheFarthestNode()
    {
        LoadPlugin();
        FlowermanAI bracken = BrackenWithANode20Away();
        // The field is overwritten with 3. Stock AvoidClosestPlayer would not evade at 3, since it
        // needs more than 5.
        bracken.mostOptimalDistance = 3f;

        bracken.AvoidClosestPlayer();

        Assert.True(bracken.evadingPlayer);
        Assert.Equal(3f, bracken.mostOptimalDistance);
    }

    [Fact]
    public void EachBrackenAvoidsWithItsOwnRecordedDistance()
    {
        LoadPlugin();
        FlowermanAI chose = BrackenWithANode20Away();
        FlowermanAI started = World.Spawn<FlowermanAI>();
        // This bracken started but never chose a node, so it goes by the 3 in its field and does
        // not evade.
        started.Start();
        chose.mostOptimalDistance = started.mostOptimalDistance = 3f;

        chose.AvoidClosestPlayer();
        started.AvoidClosestPlayer();

        Assert.True(chose.evadingPlayer);
        Assert.False(started.evadingPlayer);
    }
}
