// The host's part: loads the plugin as the BepInEx loader does, builds a small world as the game
// holds one, then calls the game methods that the plugin hooks and prints what changed.
using System;
using DunGen;
using DunGen.Graph;
using LegalCompany;
using UnityEngine;

// Adding the component runs the plugin's Awake, as AddComponent does for any component. Every game
// call below comes after it, so each call passes through the plugin's hooks.
new GameObject("BepInEx_Manager").AddComponent<Plugin>();

Item NewItem(string name) => new Item { name = name, itemName = name };
EnemyType NewEnemy(string name, bool daytime, bool outside) => new EnemyType { name = name, enemyName = name, isDaytimeEnemy = daytime, isOutsideEnemy = outside };
SpawnableMapObject Turrets(float count) => new SpawnableMapObject { prefabToSpawn = new GameObject("TurretContainer"), numberToSpawn = new AnimationCurve(new Keyframe(0f, count), new Keyframe(1f, count)) };
SelectableLevel NewMoon(string name, int minScrap, int maxScrap, params Item[] scrap)
{
    SelectableLevel moon = new SelectableLevel { name = name, minScrap = minScrap, maxScrap = maxScrap, factorySizeMultiplier = 1f };
    foreach(Item item in scrap)
        moon.spawnableScrap.Add(new SpawnableItemWithRarity { spawnableItem = item, rarity = 10 });
    return moon;
}

Item cog = NewItem("Cog1"), giftBox = NewItem("GiftBox"), goldBar = NewItem("GoldBar"), bell = NewItem("Bell");
Item[] storeItems = { NewItem("Jetpack"), NewItem("ZapGun"), NewItem("StunGrenade"), NewItem("RadarBooster") };
AllItemsList allItems = new AllItemsList();
allItems.itemsList.AddRange(new[] { cog, giftBox, goldBar, bell });
allItems.itemsList.AddRange(storeItems);
// Round start replaces these: the store test expects 40 battery for the jetpack and 200, 40 and 50
// credits for the other three.
storeItems[0].batteryUsage = 50f;
storeItems[1].creditsWorth = 400;
storeItems[2].creditsWorth = 30;
storeItems[3].creditsWorth = 60;

QuickMenuManager quickMenu = new GameObject("QuickMenu").AddComponent<QuickMenuManager>();
// Round start copies enemies from this level onto known moons, each into the inside, outside or
// daytime list that its flags name.
quickMenu.testAllEnemiesLevel = new SelectableLevel { name = "TestAllEnemiesLevel" };
quickMenu.testAllEnemiesLevel.DaytimeEnemies.Add(new SpawnableEnemyWithRarity { enemyType = NewEnemy("RedLocustBees", true, true) });
quickMenu.testAllEnemiesLevel.OutsideEnemies.Add(new SpawnableEnemyWithRarity { enemyType = NewEnemy("ForestGiant", false, true) });
quickMenu.testAllEnemiesLevel.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = NewEnemy("Blob", false, false) });
EnemyType butler = NewEnemy("Butler", false, false);
quickMenu.testAllEnemiesLevel.Enemies.Add(new SpawnableEnemyWithRarity { enemyType = butler });

RoundManager roundManager = new GameObject("RoundManager").AddComponent<RoundManager>();
// This multiplier scales the knife's roll, truncated to int: a roll of 150 at 0.4 gives 60.
roundManager.scrapValueMultiplier = 0.4f;
// Indexed by the ids in a moon's dungeonFlowTypes.
roundManager.dungeonFlowTypes = new[]
{
    new IndoorMapType { dungeonFlow = new DungeonFlow { name = "Level1Flow" }, MapTileSize = 1f },
    new IndoorMapType { dungeonFlow = new DungeonFlow { name = "Level2Flow" }, MapTileSize = 1f },
    new IndoorMapType { dungeonFlow = new DungeonFlow { name = "Level3Flow" }, MapTileSize = 1f },
};

SelectableLevel assurance = NewMoon("AssuranceLevel", 13, 15, cog, giftBox);
// Snowy and with a scrap table, so round start raises its GiftBox rarity (from 10 to 40 in the
// tests).
assurance.levelIncludesSnowFootprints = true;
SelectableLevel march = NewMoon("MarchLevel", 13, 17, cog);
SelectableLevel dine = NewMoon("DineLevel", 22, 25, cog);
SelectableLevel artifice = NewMoon("ArtificeLevel", 26, 31, goldBar);
// Ids 0 and 1 point at Level1Flow and Level2Flow. Round start sets each rarity by the flow the id
// points at, not by the id itself.
artifice.dungeonFlowTypes = new[] { new IntWithRarity { id = 0, rarity = 150 }, new IntWithRarity { id = 1, rarity = 100 } };
artifice.spawnableMapObjects = new[] { Turrets(3f) };
SelectableLevel liquidation = NewMoon("LiquidationLevel", 20, 25, cog);
// Round start hands Artifice Liquidation's turret curve, whichever of the two comes first in
// levels.
liquidation.spawnableMapObjects = new[] { Turrets(6f) };
SelectableLevel company = NewMoon("CompanyBuildingLevel", 0, 0);
SelectableLevel[] moons = { assurance, march, dine, artifice, liquidation, company };

StartMatchLever lever = new GameObject("StartGameLever").AddComponent<StartMatchLever>();
StartOfRound round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
round.levels = moons;
round.allItemsList = allItems;
// The apparatus rolls new System.Random(1234).Next(40, 120); the knife adds its network id to this
// seed.
round.randomMapSeed = 1234;

Console.WriteLine("\n== Round starts");
// Called by hand, as no engine runs here. The loop then prints the ranges and sizes that it
// rewrote.
round.Start();
foreach(SelectableLevel moon in moons)
    Console.WriteLine($"{moon.name}: scrap {moon.minScrap}..{moon.maxScrap}, interior size {moon.factorySizeMultiplier}");

Console.WriteLine("\n== Lever pulled; loot spawns");
lever.leverHasBeenPulled = true;
LungProp apparatus = new GameObject("LungApparatus").AddComponent<LungProp>();
// Set before Start so the hook finds the stock 80; other values stay as they are (95 stays 95 in
// the tests).
apparatus.scrapValue = 80;
apparatus.Start();
Console.WriteLine($"Apparatus: 80 -> {apparatus.scrapValue}");
KnifeItem knife = new GameObject("KnifeItem").AddComponent<KnifeItem>();
// The seed becomes 1234 + 42 = 1276, and the roll from Next(70, 210) is then scaled by 0.4.
knife.NetworkObjectId = 42;
knife.Start();
Console.WriteLine($"Knife: {knife.scrapValue}");

Console.WriteLine("\n== A nutcracker on a client");
NutcrackerEnemyAI nutcracker = new GameObject("NutcrackerEnemy").AddComponent<NutcrackerEnemyAI>();
// The seed comes before the grab. This nutcracker is not the server, so the stock 60 gun is
// rerolled from seed 5678 into 25..89.
nutcracker.InitializeNutcrackerValuesClientRpc(5678);
ShotgunItem shotgun = new GameObject("Shotgun").AddComponent<ShotgunItem>();
shotgun.scrapValue = 60;
nutcracker.GrabGun(shotgun);
Console.WriteLine($"Shotgun: 60 -> {shotgun.scrapValue}");

Console.WriteLine("\n== TZP in use for one frame");
TetraChemicalItem tzp = new GameObject("TZPInhalant").AddComponent<TetraChemicalItem>();
tzp.isBeingUsed = true;
tzp.Update();
// One 0.02 s frame takes 0.02 / 24 off the charge, so deltaTime over the charge used gives 24 s
// instead of the stock 22.
Console.WriteLine($"TZP: charge {tzp.charge}, a full charge lasts {Time.deltaTime / (1f - tzp.charge):0.#} s");

Console.WriteLine("\n== Interior generates on Artifice, dungeon type 4");
round.currentLevel = artifice;
// Artifice with dungeon type 4 shortens the interior to 0.9; type 3, or March, keeps 1.
roundManager.currentDungeonType = 4;
RuntimeDungeon dungeon = new GameObject("DungeonGenerator").AddComponent<RuntimeDungeon>();
dungeon.Generate();
Console.WriteLine($"LengthMultiplier: 1 -> {dungeon.Generator.LengthMultiplier}");

Console.WriteLine("\n== A bracken avoids the closest player");
FlowermanAI bracken = new GameObject("Flowerman").AddComponent<FlowermanAI>();
GameObject near = new GameObject("AINode"), far = new GameObject("AINode");
near.transform.position = new Vector3(3f, 0f, 0f);
far.transform.position = new Vector3(20f, 0f, 0f);
// From the origin the nodes lie 3 and 20 units away, so the choice records 20.
bracken.allAINodes = new[] { near, far };
bracken.Start();
Vector3 player = new Vector3(0f, 0f, 0f);
bracken.ChooseFarthestNodeFromPosition(player);
Console.WriteLine($"Farthest node from the player: {bracken.mostOptimalDistance}");
// The game's other node searches write mostOptimalDistance too.
bracken.mostOptimalDistance = 3f;
// The bracken evades on the 20 recorded at the choice, not the 3 now in the field, and the field
// still reads 3 afterwards.
bracken.AvoidClosestPlayer();
Console.WriteLine($"Avoids with mostOptimalDistance 3: evading {bracken.evadingPlayer}, mostOptimalDistance after {bracken.mostOptimalDistance}");
