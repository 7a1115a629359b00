/*
 * Rebalances the game through Harmony patches. A postfix on StartOfRound.Start caches the
 * StartMatchLever and rewrites per-level scrap counts, scrap, enemy and interior-flow rarities, a
 * few item prices and enemy and interior settings. Later patches reroll the values of particular
 * scrap items, change one float constant in TetraChemicalItem.Update and shrink interior length on
 * two levels before generation. For the Flowerman, Start, ChooseFarthestNodeFromPosition and a
 * prefix/postfix pair around AvoidClosestPlayer share a weak per-instance table. The level,
 * scrap-value and interior patches return early on a challenge file.
 */
using HarmonyLib;
using MonoMod.Utils;
using System.Collections.Generic;
using System.Linq;
using System.Reflection.Emit;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace LegalCompany
{
    /// <summary>
    /// A class-level HarmonyPatch with no target lets PatchAll find this class, and each method's
    /// own attributes give its target. Every member is static, so Harmony can call the patches
    /// without an instance.
    /// </summary>
    [HarmonyPatch]
    class Patches
    {
        /// <summary>
        /// Set by the StartOfRound postfix and read by the LungProp and GrabbableObject patches.
        /// While it is null or unpulled, those patches change nothing, so objects that start before
        /// the lever is pulled keep their value.
        /// </summary>
        static StartMatchLever startMatchLever = null;
        /// <summary>
        /// Kept per Flowerman. Negative or absent means no distance recorded; the AvoidClosestPlayer
        /// prefix only overrides mostOptimalDistance when its own is zero or more.
        /// </summary>
        static readonly ConditionalWeakTable<FlowermanAI, StrongBox<float>> tempNodeDistance = new ConditionalWeakTable<FlowermanAI, StrongBox<float>>();

        /// <summary>
        /// The very low priority makes this postfix run after higher-priority postfixes on the same
        /// Start method.
        /// </summary>
        [HarmonyPatch(typeof(StartOfRound), "Start")]
        [HarmonyPostfix]
        [HarmonyPriority(Priority.VeryLow)]
        static void StartOfRoundPostStart(StartOfRound __instance)
        {
            // Cached before the challenge check, so the lever is found even on challenge files;
            // the scrap patches then stop on their own challenge check.
            startMatchLever = Object.FindObjectOfType<StartMatchLever>();

            if(__instance.isChallengeFile)
                return;

            // Collects each distinct EnemyType by asset name from the inside, outside and daytime
            // lists of the quick menu's all-enemies test level, and the first occurrence of a name
            // wins. Without a QuickMenuManager the map stays empty, and every enemy override below
            // is skipped without a log.
            Dictionary<string, EnemyType> enemies = new Dictionary<string, EnemyType>();
            QuickMenuManager quickMenuManager = Object.FindObjectOfType<QuickMenuManager>();
            if(quickMenuManager != null)
            {
                List<SpawnableEnemyWithRarity>[] testAllEnemies = new List<SpawnableEnemyWithRarity>[]
                {
                    quickMenuManager.testAllEnemiesLevel.Enemies,
                    quickMenuManager.testAllEnemiesLevel.OutsideEnemies,
                    quickMenuManager.testAllEnemiesLevel.DaytimeEnemies
                };
                foreach(List<SpawnableEnemyWithRarity> spawnableEnemyList in testAllEnemies)
                {
                    foreach(SpawnableEnemyWithRarity spawnableEnemyWithRarity in spawnableEnemyList)
                    {
                        if(!enemies.ContainsKey(spawnableEnemyWithRarity.enemyType.name))
                            enemies.Add(spawnableEnemyWithRarity.enemyType.name, spawnableEnemyWithRarity.enemyType);
                    }
                }
            }

            // Falls back to a scene search when the singleton isn't set. If it is still null, the
            // interior-flow rarity and tile-size edits are skipped.
            RoundManager roundManager = RoundManager.Instance ?? Object.FindObjectOfType<RoundManager>();

            // Scratch maps from asset name to new rarity. A level's case fills them and the shared
            // steps below consume and clear them, so one level's overrides never carry into the
            // next.
            Dictionary<string, int> enemyRarity = new Dictionary<string, int>();
            Dictionary<string, int> scrapRarity = new Dictionary<string, int>();
            Dictionary<string, int> dungeonFlowRarity = new Dictionary<string, int>();

            // Artifice's turret entry and Liquidation's turret curve are captured separately and
            // joined after the loop, so the order of levels in the list doesn't matter.
            SpawnableMapObject artificeTurretMapObject = null;
            AnimationCurve artificeTurretCurve = null;
            
            foreach(SelectableLevel level in __instance.levels)
            {
                // Cases set scrap counts, size and weather flags directly on the level and queue
                // rarity overrides into the scratch maps. Levels with no case still pass through
                // the steps below, which do nothing while the maps are empty.
                switch(level.name)
                {
                    case "ExperimentationLevel":
                        level.minScrap = 11;
                        level.maxScrap = 16;
                        break;

                    case "AssuranceLevel":
                        level.minScrap = 11;
                        scrapRarity.AddRange(new Dictionary<string, int>() {
                            { "Cog1",          94 },
                            { "EnginePart1",   80 },
                            { "BigBolt",       89 },
                            { "ToyCube",       18 },
                            { "StopSign",      27 },
                            { "YieldSign",     28 },
                            { "ToiletPaperRolls", 18 },
                            { "MetalSheet",   100 }
                        });
                        break;

                    case "VowLevel":
                        scrapRarity.AddRange(new Dictionary<string, int>() {
                            { "Cog1",          30 },
                            { "EnginePart1",   31 },
                            { "BottleBin",     58 },
                            { "Flask",         49 },
                            { "ToiletPaperRolls", 32 },
                            { "PlasticCup",    27 }
                        });
                        dungeonFlowRarity.Add("Level3Flow", 300); // moon is large; maze-y interiors
                        break;

                    case "MarchLevel":
                        level.minScrap            = 16;
                        level.maxScrap            = 21;
                        level.factorySizeMultiplier = 1.8f;
                        enemyRarity.Add("RedLocustBees", 72);
                        scrapRarity.AddRange(new Dictionary<string, int>() {
                            { "Cog1",          25 },     // dirgible part
                            { "EnginePart1",   25 },     // jet engine part
                            { "BottleBin",     30 },
                            { "ToiletPaperRolls", 34 },
                            { "PlasticCup",    22 },     // s q u i s h
                            { "Bell",          40 },
                            { "MoldPan",       13 }
                        });
                        level.maxEnemyPowerCount  = 11;
                        level.overrideWeather     = true;
                        break;

                    case "OffenseLevel":
                        scrapRarity.AddRange(new Dictionary<string, int>() {
                            { "Cog1",          30 },     // dirgible part
                            { "EnginePart1",   40 },     // jet engine part
                            { "MetalSheet",    23 },
                            { "BigBolt",       59 },
                            { "ToyCube",       31 },
                            { "StopSign",      34 },
                            { "YieldSign",     17 },
                            { "ToiletPaperRolls", 19 },
                            { "Bell",          28 }
                        });
                        level.maxScrap = 19;
                        dungeonFlowRarity.Add("Level3Flow", 300); // moon is large; maze-y interiors
                        break;

                    case "AdamanceLevel":
                        level.minScrap = 19;
                        level.maxScrap = 24;
                        dungeonFlowRarity.Add("Level2Flow", 17); // more open interiors; rejoins Artifice; higher yield
                        break;

                    case "RendLevel":
                        level.factorySizeMultiplier = 1.6f;
                        enemyRarity.AddRange(new Dictionary<string, int>() {
                            { "SpringMan",    70 },
                            { "Jester",       69 },
                            { "SandWorm",     18 }
                        });
                        break;

                    case "DineLevel":
                        level.maxScrap = 28;
                        scrapRarity.AddRange(new Dictionary<string, int>() {
                            { "Cog1",          15 },
                            { "EnginePart1",   14 },
                            { "FancyLamp",     54 },
                            { "Ring",          26 },
                            { "RobotToy",      26 },
                            { "PillBottle",    14 },
                            { "PerfumeBottle", 34 },
                            { "BottleBin",     30 },
                            { "Hairdryer",     22 },
                            { "7Ball",         30 },
                            { "Airhorn",       16 },
                            { "ClownHorn",     17 },
                            { "FancyPainting", 50 },
                            { "CashRegister",  12 },
                            { "Candy",         16 },
                            { "GiftBox",       21 },
                            { "TragedyMask",   64 }
                        });
                        enemyRarity.AddRange(new Dictionary<string, int>() {
                            { "DressGirl",       3 }, // listed as both Daytime & Outside
                            { "SandSpider",      7 },
                            { "Blob",            3 },
                            { "HoarderBug",      8 },
                            { "Jester",          5 }, // listed both as Daytime
                            { "Centipede",       6 },
                            { "ForestGiant",    28 },
                            { "Butler",         14 }  // listed as both Daytime & Outside
                        });
                        // These keyframes replace the level's outside-enemy spawn curve; the log
                        // line notes only that it changed, not the values.
                        level.outsideEnemySpawnChanceThroughDay = new AnimationCurve(
                            new Keyframe(-7.7369623e-07f, -2.8875f),
                            new Keyframe(0.47669196f, 0.6959345f),
                            new Keyframe(1.0052626f, 5.3594007f));
                        Plugin.Logger.LogDebug($"{level.name}.outsideEnemySpawnChanceThroughDay");
                        level.maxEnemyPowerCount = 15;
                        break;

                    case "TitanLevel":
                        level.maxScrap = 36;
                        scrapRarity.AddRange(new Dictionary<string, int>() {
                            { "Cog1",          19 },     // Dirgible part
                            { "EnginePart1",   19 },     // Jet engine part
                            { "FancyLamp",     29 },
                            { "FancyPainting", 44 },
                            { "PerfumeBottle", 16 },
                            { "Mug",           44 },
                            { "7Ball",         24 },
                            { "DiyFlashbang", 10 },
                            { "WhoopieCushion", 18 }
                        });
                        enemyRarity.AddRange(new Dictionary<string, int>() {
                            { "Blob",           29 },
                            { "ForestGiant",    20 },
                            { "DressGirl",      28 },     // listed as both Daytime & Outside
                            { "RadMech",        13 }
                        });
                        dungeonFlowRarity.Add("Level2Flow", 69); // rejoins Artifice; higher yield
                        level.canSpawnMold = false; // existing mold interferes with ship takeoff somehow
                        break;

                    case "ArtificeLevel":
                        level.minScrap = 31;
                        level.maxScrap = 38;
                        level.factorySizeMultiplier = 2f; // should be alone on the throne
                        scrapRarity.AddRange(new Dictionary<string, int>() {
                            { "GoldBar",       36 }
                        });
                        dungeonFlowRarity.AddRange(new Dictionary<string, int>() {
                            { "Level1Flow",   94 }, // big gold zone
                            { "Level2Flow",  300 }  // small gold zone
                        });
                        // turret quantity
                        artificeTurretMapObject = level.spawnableMapObjects.FirstOrDefault((spawnableMapObject) => {
                            // Matches by prefab name, and the null-conditional skips entries
                            // without a prefab. With no match the field stays null, which cancels
                            // the turret swap after the loop.
                            return spawnableMapObject.prefabToSpawn?.name == "TurretContainer";
                        });
                        break;

                    case "EmbrionLevel":
                        level.minScrap = 20;
                        level.maxScrap = 25;
                        scrapRarity.AddRange(new Dictionary<string, int>() {
                            { "YieldSign",     12 },
                            { "GiftBox",       64 },
                            { "EasterEgg",     17 },
                            { "ControlPad",    52 }, // Micro-controller
                            { "SoccerBall",    45 },
                            { "MetalSheet",    65 }, // Metal sheet?? what's this doing here?
                            { "Cog1",          37 }, // Dirgible part
                            { "EnginePart1",   40 }, // Jet engine part
                            { "BigBolt",       55 },
                            { "FlashLaserPointer", 10 },
                            { "BottleBin",     42 },
                            { "RobotToy",      49 },
                            { "MagnifyingGlass", 37 },
                            { "TeaKettle",     23 },
                            { "Dentures",      37 },
                            { "Phone",         45 },
                            { "Airhorn",       39 },
                            { "ClownHorn",     31 }
                        });
                        level.canSpawnMold = false; // existing mold interferes with ship takeoff somehow
                        break;

                    case "LiquidationLevel":
                        // Only the curve is taken and Liquidation's own entry is left as is. If no
                        // TurretContainer exists, ?. yields null, which also cancels the swap.
                        artificeTurretCurve = level.spawnableMapObjects.FirstOrDefault((spawnableMapObject) => {
                            return spawnableMapObject.prefabToSpawn?.name == "TurretContainer";
                        })?.numberToSpawn;
                        break;
                }

                // apply scrap rarity rebalance
                if(scrapRarity.Count > 0)
                {
                    // A matching entry gets the override, and its name is removed from the map, so
                    // only items the level lacks remain afterwards. Example: Assurance queues
                    // MetalSheet 100; if the level has it, that entry becomes 100, otherwise
                    // MetalSheet is appended below.
                    foreach(SpawnableItemWithRarity itemWithRarity in level.spawnableScrap)
                    {
                        if(scrapRarity.ContainsKey(itemWithRarity.spawnableItem.name))
                        {
                            Plugin.Logger.LogDebug($"{level.name}.spawnableScrap: {itemWithRarity.spawnableItem.itemName} - {itemWithRarity.rarity} => {scrapRarity[itemWithRarity.spawnableItem.name]}");
                            itemWithRarity.rarity = scrapRarity[itemWithRarity.spawnableItem.name];
                            scrapRarity.Remove(itemWithRarity.spawnableItem.name);
                        }

                        // On snowy levels other than Artifice, gift boxes get +30 on top of any
                        // override: a GiftBox override of 64 becomes 94. This runs only on levels
                        // with scrap overrides and only on entries already in the list, not on
                        // those appended below.
                        if(itemWithRarity.spawnableItem.name == "GiftBox" && level.levelIncludesSnowFootprints && level.name != "ArtificeLevel")
                        {
                            Plugin.Logger.LogDebug($"{level.name}.spawnableScrap: \"GiftBox\" - {itemWithRarity.rarity} => {itemWithRarity.rarity + 30}");
                            itemWithRarity.rarity += 30;
                        }
                    }
                    if(scrapRarity.Count > 0)
                    {
                        // Leftover names are looked up in the global item list and appended as new
                        // scrap entries; a name with no matching item is dropped without a log.
                        foreach(KeyValuePair<string, int> itemID in scrapRarity)
                        {
                            Item item = __instance.allItemsList.itemsList.FirstOrDefault((item) => { return item.name == itemID.Key; });
                            if(item != null)
                            {
                                level.spawnableScrap.Add(new SpawnableItemWithRarity() { spawnableItem = item, rarity = itemID.Value });
                                Plugin.Logger.LogDebug($"{level.name}.spawnableScrap: +({item.itemName}, {itemID.Value})");
                            }
                        }
                    }
                    scrapRarity.Clear();
                }

                // apply enemy rarity rebalance
                if(enemyRarity.Count > 0)
                {
                    // Each override looks up its EnemyType by name and picks the target list from
                    // the type's flags. An existing entry for that same type gets the new rarity;
                    // otherwise a new entry is appended.
                    foreach(KeyValuePair<string, int> enemyRarityEntry in enemyRarity)
                    {
                        if(enemies.TryGetValue(enemyRarityEntry.Key, out EnemyType enemy))
                        {
                            List<SpawnableEnemyWithRarity> spawnableEnemyList = null;
                            string listName = string.Empty;

                            // A type flagged both daytime and outside goes to DaytimeEnemies,
                            // because this check comes first.
                            if(enemy.isDaytimeEnemy)
                            {
                                spawnableEnemyList = level.DaytimeEnemies;
                                listName = "DaytimeEnemies";
                            }
                            else if(enemy.isOutsideEnemy && enemy.name != "MaskedPlayerEnemy") // Masked shouldn't be an outside enemy but it is on vanilla. it is now
                            {
                                spawnableEnemyList = level.OutsideEnemies;
                                listName = "OutsideEnemies";
                            }
                            else
                            {
                                spawnableEnemyList = level.Enemies;
                                listName = "Enemies";
                            }

                            // Matched by reference to the same EnemyType instance, not by name.
                            SpawnableEnemyWithRarity enemyWithRarity = spawnableEnemyList.FirstOrDefault((spawnableEnemyWithRarity) => { return spawnableEnemyWithRarity.enemyType == enemy; });
                            if(enemyWithRarity != null)
                            {
                                Plugin.Logger.LogDebug($"{level.name}.{listName}: {enemyWithRarity.enemyType.enemyName} - {enemyWithRarity.rarity} => {enemyRarityEntry.Value}");
                                enemyWithRarity.rarity = enemyRarityEntry.Value;
                            }
                            else
                            {
                                spawnableEnemyList.Add(new SpawnableEnemyWithRarity()
                                {
                                    enemyType = enemy,
                                    rarity = enemyRarityEntry.Value
                                });
                                Plugin.Logger.LogDebug($"{level.name}.{listName}: +({enemy.enemyName}, {enemyRarityEntry.Value})");
                            }
                        }
                    }
                    enemyRarity.Clear();
                }

                if(dungeonFlowRarity.Count > 0)
                {
                    // Each entry's id indexes RoundManager's flow table to get the flow name. Only
                    // flows the level already lists change rarity; a queued name the level doesn't
                    // list is not added.
                    if(level.dungeonFlowTypes.Length > 0 && roundManager != null)
                    {
                        foreach(IntWithRarity dungeonFlowType in level.dungeonFlowTypes)
                        {
                            if(dungeonFlowRarity.TryGetValue(roundManager.dungeonFlowTypes[dungeonFlowType.id].dungeonFlow?.name, out int newRarity))
                            {
                                Plugin.Logger.LogDebug($"{level.name}.dungeonFlowTypes: {roundManager.dungeonFlowTypes[dungeonFlowType.id].dungeonFlow.name}, {dungeonFlowType.rarity} -> {newRarity}");
                                dungeonFlowType.rarity = newRarity;
                            }
                        }
                    }
                    // Cleared even when RoundManager is missing, so the map is empty for the next
                    // level.
                    dungeonFlowRarity.Clear();
                }
            }

            // Gives Artifice's turret entry Liquidation's turret count curve; if either one wasn't
            // found, Artifice keeps its own.
            if(artificeTurretMapObject != null && artificeTurretCurve != null)
            {
                artificeTurretMapObject.numberToSpawn = artificeTurretCurve;
                Plugin.Logger.LogDebug("ArtificeLevel.spawnableMapObjects.TurretContainer");
            }

            // item changes
            foreach(Item item in __instance.allItemsList.itemsList)
            {
                // Matched by asset name. The logs print batteryUsage in seconds and creditsWorth
                // in dollars.
                switch(item.name)
                {
                    case "Jetpack":
                        Plugin.Logger.LogDebug($"{item.name}.batteryUsage: {item.batteryUsage}s -> 40s");
                        item.batteryUsage = 40f;
                        break;
                    case "ZapGun":
                        Plugin.Logger.LogDebug($"{item.name}.creditsWorth: {item.creditsWorth} -> $200");
                        item.creditsWorth = 200;
                        break;
                    case "StunGrenade":
                        Plugin.Logger.LogDebug($"{item.name}.creditsWorth: {item.creditsWorth} -> $40");
                        item.creditsWorth = 40;
                        break;
                    case "RadarBooster":
                        Plugin.Logger.LogDebug($"{item.name}.creditsWorth: {item.creditsWorth} -> $50");
                        item.creditsWorth = 50;
                        break;
                    default:
                        break;
                }
            }

            // in-game enemy changes
            foreach(KeyValuePair<string, EnemyType> enemy in enemies)
            {
                // Keys come from the map built from the test level, so this edit is skipped when
                // that map is empty.
                switch(enemy.Key)
                {
                    case "Butler":
                        enemy.Value.increasedChanceInterior = 1;
                        Plugin.Logger.LogDebug("Butler.increasedChanceInterior: 1");
                        break;
                    default:
                        break;
                }
            }

            // Finds the Level3Flow entry in RoundManager's table; nothing changes if RoundManager
            // or that flow is missing.
            IndoorMapType dungeonType = roundManager != null ?
                roundManager.dungeonFlowTypes.FirstOrDefault((dungeonFlowType) => { return dungeonFlowType.dungeonFlow.name == "Level3Flow"; }) :
                null;
            if(dungeonType != null)
            {
                Plugin.Logger.LogDebug($"Level3Flow.MapTileSize: {dungeonType.MapTileSize} -> 1.1");
                dungeonType.MapTileSize = 1.111111f; // long weighted ruins
            }
        }

        /// <summary>
        /// Acts only on peers that are not the server, and only while the gun's value is exactly
        /// 60. Harmony's triple underscore injects the private randomSeedNumber field. Next(25, 90)
        /// returns 25 to 89, and seeding with randomSeedNumber makes peers with the same seed draw
        /// the same value.
        /// </summary>
        [HarmonyPatch(typeof(NutcrackerEnemyAI), "GrabGun")]
        [HarmonyPostfix]
        static void PostGrabGun(NutcrackerEnemyAI __instance, int ___randomSeedNumber)
        {
            if(StartOfRound.Instance.isChallengeFile || __instance.IsServer || __instance.gun.scrapValue != 60)
                return;
            __instance.gun.SetScrapValue(new System.Random(___randomSeedNumber).Next(25, 90));
        }

        /// <summary>
        /// Repeats the same seeded draw after the client RPC that initialises Nutcracker values, so
        /// clients with matching seeds agree on the gun value without syncing it. It skips when no
        /// gun is set, and unlike PostGrabGun it doesn't check the current value or exclude the
        /// server.
        /// </summary>
        [HarmonyPatch(typeof(NutcrackerEnemyAI), "InitializeNutcrackerValuesClientRpc")]
        [HarmonyPostfix]
        static void PostInitializeNutcrackerValuesClientRpc(NutcrackerEnemyAI __instance, int ___randomSeedNumber)
        {
            if(StartOfRound.Instance.isChallengeFile || __instance.gun == null)
                return;
            __instance.gun.SetScrapValue(new System.Random(___randomSeedNumber).Next(25, 90)); // forgot to make client sync value
        }

        /// <summary>
        /// After the lever is pulled, a lung prop whose value is still exactly 80 is redrawn from
        /// 40 to 119 using the round's map seed. Every such prop in a round uses the same seed, so
        /// all of them draw the same number.
        /// </summary>
        [HarmonyPatch(typeof(LungProp), "Start")]
        [HarmonyPostfix]
        static void LungPropPostStart(LungProp __instance)
        {
            if(StartOfRound.Instance.isChallengeFile || startMatchLever == null || !startMatchLever.leverHasBeenPulled || __instance.scrapValue != 80)
                return;
            __instance.scrapValue = new System.Random(StartOfRound.Instance.randomMapSeed).Next(40, 120);
        }

        /// <summary>
        /// Uses the same lever gate as the lung patch but runs for every grabbable object; only
        /// knives change. The seed is the map seed plus the network id, so each knife gets its own
        /// draw. Next(70, 210) gives 70 to 209, which is scaled by the round multiplier and
        /// truncated: a draw of 150 with a multiplier of 0.4 gives 60.
        /// </summary>
        [HarmonyPatch(typeof(GrabbableObject), "Start")]
        [HarmonyPostfix]
        static void GrabbableObjectPostStart(GrabbableObject __instance)
        {
            if(StartOfRound.Instance.isChallengeFile || startMatchLever == null || !startMatchLever.leverHasBeenPulled)
                return;
            switch(__instance)
            {
                case KnifeItem knife:
                    knife.SetScrapValue((int)(new System.Random(StartOfRound.Instance.randomMapSeed + (int)__instance.NetworkObjectId).Next(70, 210) * RoundManager.Instance.scrapValueMultiplier));
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Scans the Update IL for the first float constant 22 and changes it to 24, then returns
        /// the edited list right away, so only that first match changes. If no such constant
        /// exists, the original sequence comes back unchanged.
        /// </summary>
        [HarmonyPatch(typeof(TetraChemicalItem), "Update")]
        [HarmonyTranspiler]
        static IEnumerable<CodeInstruction> TZPUpdate(IEnumerable<CodeInstruction> instructions)
        {
            List<CodeInstruction> instructionList = instructions.ToList();
            for(var i = 0; i < instructionList.Count; i++)
            {
                if(instructionList[i].opcode == OpCodes.Ldc_R4 && (float)instructionList[i].operand == 22f)
                {
                    instructionList[i].operand = 24f;
                    Plugin.Logger.LogDebug("Transpiler (TZP capacity): Increase to 24");
                    return instructionList;
                }
            }
            return instructions;
        }

        /// <summary>
        /// As a prefix, this changes LengthMultiplier before generation starts, and only when
        /// currentDungeonType is 4 on Artifice or Dine. The multiplier is scaled rather than set,
        /// so it compounds with whatever value is already there.
        /// </summary>
        [HarmonyPatch(typeof(DunGen.RuntimeDungeon), "Generate")]
        [HarmonyPrefix]
        static void RuntimeDungeonPreGenerate(DunGen.RuntimeDungeon __instance)
        {
            if(StartOfRound.Instance.isChallengeFile || RoundManager.Instance.currentDungeonType != 4)
                return;
            switch(StartOfRound.Instance.currentLevel.name)
            {
                case "ArtificeLevel":
                    __instance.Generator.LengthMultiplier *= 0.9f; // 20% reduced floor area
                    break;
                case "DineLevel":
                    // The factor is the smallest of: levels[6]'s factory size divided by Dine's,
                    // times 1.0833333; 0.923077; and 1. Example: a ratio of 0.8 gives 0.8667,
                    // which is below 0.923077 and is used.
                    __instance.Generator.LengthMultiplier *= Mathf.Min(StartOfRound.Instance.levels[6].factorySizeMultiplier / StartOfRound.Instance.currentLevel.factorySizeMultiplier * 1.0833333f, 0.923077f, 1f); // 14.4% reduced floor area
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// GetOrCreateValue creates the entry here, so the later Flowerman patches normally find
        /// one.
        /// </summary>
        [HarmonyPatch(typeof(FlowermanAI), "Start")]
        [HarmonyPostfix]
        static void FlowermanAIPostStart(FlowermanAI __instance)
        {
            // Reset for each spawned Flowerman, so no distance is used before it chooses a node.
            tempNodeDistance.GetOrCreateValue(__instance).Value = -1;
        }

        /// <summary>
        /// Patches the base EnemyAI method, so it runs for every enemy. It records only for
        /// Flowermen, and only when a node was chosen, storing the mostOptimalDistance left after
        /// that choice.
        /// </summary>
        [HarmonyPatch(typeof(EnemyAI), "ChooseFarthestNodeFromPosition")]
        [HarmonyPostfix]
        static void PostChooseFarthestNodeFromPosition(EnemyAI __instance, Transform __result)
        {
            if(__result == null)
                return;
            switch(__instance)
            {
                case FlowermanAI flowerman:
                    tempNodeDistance.GetOrCreateValue(flowerman).Value = flowerman.mostOptimalDistance;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Harmony passes __state from this prefix to the postfix below. The live value is saved
        /// and then replaced with the distance recorded at the last node choice. Example: field 5,
        /// recorded 12: the method sees 12 and the postfix puts back 5.
        /// </summary>
        [HarmonyPatch(typeof(FlowermanAI), "AvoidClosestPlayer")]
        [HarmonyPrefix]
        static void FlowermanAIPreAvoidClosestPlayer(FlowermanAI __instance, out float __state)
        {
            __state = __instance.mostOptimalDistance;
            if(tempNodeDistance.TryGetValue(__instance, out StrongBox<float> nodeDistance) && nodeDistance.Value >= 0)
            {
                __instance.mostOptimalDistance = nodeDistance.Value;
            }
        }

        /// <summary>
        /// Restores the saved value, so the swap lasts for this one call only; anything the method
        /// itself writes to mostOptimalDistance is overwritten as well.
        /// </summary>
        [HarmonyPatch(typeof(FlowermanAI), "AvoidClosestPlayer")]
        [HarmonyPostfix]
        static void FlowermanAIPostAvoidClosestPlayer(FlowermanAI __instance, float __state)
        {
            __instance.mostOptimalDistance = __state;
        }
    }
}
