using System;
using LegalCompany;
using UnityEngine;
using Object = UnityEngine.Object;

// The host's part for the tests. Harmony's patches are process-wide, so the plugin is loaded once
// for the whole run, as the BepInEx loader loads it; each World then stands for one game scene,
// and disposing it takes its objects out of the scene so that no later test finds them.
sealed class World : IDisposable
{
    static Plugin plugin;

    public readonly StartMatchLever Lever;
    public readonly QuickMenuManager Menu;
    public readonly RoundManager RoundManager;
    public readonly StartOfRound Round;

    public static void LoadPlugin()
    {
        if(plugin == null)
            plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }

    public World(params SelectableLevel[] levels)
    {
        LoadPlugin();
        Lever = new GameObject("StartGameLever").AddComponent<StartMatchLever>();
        Menu = new GameObject("QuickMenu").AddComponent<QuickMenuManager>();
        Menu.testAllEnemiesLevel = new SelectableLevel();
        RoundManager = new GameObject("RoundManager").AddComponent<RoundManager>();
        RoundManager.scrapValueMultiplier = 1f;
        Round = new GameObject("StartOfRound").AddComponent<StartOfRound>();
        Round.levels = levels;
        Round.allItemsList = new AllItemsList();
        Round.randomMapSeed = 1234;
    }

    public void Dispose()
    {
        Object.Destroy(Lever);
        Object.Destroy(Menu);
        Object.Destroy(RoundManager);
        Object.Destroy(Round);
    }

    public static Item NewItem(string name) => new Item { name = name, itemName = name };

    public static EnemyType NewEnemy(string name, bool daytime = false, bool outside = false) =>
        new EnemyType { name = name, enemyName = name, isDaytimeEnemy = daytime, isOutsideEnemy = outside };

    public static SelectableLevel NewMoon(string name, params Item[] scrap)
    {
        SelectableLevel moon = new SelectableLevel { name = name, minScrap = 5, maxScrap = 9, factorySizeMultiplier = 1f };
        foreach(Item item in scrap)
            moon.spawnableScrap.Add(new SpawnableItemWithRarity { spawnableItem = item, rarity = 10 });
        return moon;
    }

    public static T Spawn<T>() where T : MonoBehaviour, new() => new GameObject(typeof(T).Name).AddComponent<T>();
}
