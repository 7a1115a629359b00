// Stand-in for the game's own classes, which are not on these machines: the fields that the
// plugin reads and writes, and each method that it hooks with a plain body doing the part of the
// game's work that the patch depends on. No game data lives here: the example and the tests build
// their worlds.
using System.Collections.Generic;
using DunGen.Graph;
using Unity.Netcode;
using UnityEngine;

public class StartOfRound : NetworkBehaviour
{
    public static StartOfRound Instance;

    public bool isChallengeFile;
    public SelectableLevel[] levels;
    public SelectableLevel currentLevel;
    public AllItemsList allItemsList;
    public int randomMapSeed;

    void Awake()
    {
        Instance = this;
    }

    // Called by the engine when the round's scene starts.
    public void Start() { }
}

public class AllItemsList : ScriptableObject
{
    public List<Item> itemsList = new List<Item>();
}

public class Item : ScriptableObject
{
    public string itemName;
    public float batteryUsage;
    public int creditsWorth;
}

// Collections start empty, as the engine hands serialized fields over.
public class SelectableLevel : ScriptableObject
{
    public int minScrap;
    public int maxScrap;
    public float factorySizeMultiplier;
    public int maxEnemyPowerCount;
    public bool overrideWeather;
    public bool canSpawnMold;
    public bool levelIncludesSnowFootprints;
    public AnimationCurve outsideEnemySpawnChanceThroughDay;
    public List<SpawnableItemWithRarity> spawnableScrap = new List<SpawnableItemWithRarity>();
    public List<SpawnableEnemyWithRarity> Enemies = new List<SpawnableEnemyWithRarity>();
    public List<SpawnableEnemyWithRarity> OutsideEnemies = new List<SpawnableEnemyWithRarity>();
    public List<SpawnableEnemyWithRarity> DaytimeEnemies = new List<SpawnableEnemyWithRarity>();
    public SpawnableMapObject[] spawnableMapObjects = new SpawnableMapObject[0];
    public IntWithRarity[] dungeonFlowTypes = new IntWithRarity[0];
}

public class SpawnableItemWithRarity
{
    public Item spawnableItem;
    public int rarity;
}

public class SpawnableEnemyWithRarity
{
    public EnemyType enemyType;
    public int rarity;
}

public class EnemyType : ScriptableObject
{
    public string enemyName;
    public bool isDaytimeEnemy;
    public bool isOutsideEnemy;
    public int increasedChanceInterior;
}

public class SpawnableMapObject
{
    public GameObject prefabToSpawn;
    public AnimationCurve numberToSpawn;
}

// id indexes RoundManager.dungeonFlowTypes.
public class IntWithRarity
{
    public int id;
    public int rarity;
}

public class QuickMenuManager : MonoBehaviour
{
    public SelectableLevel testAllEnemiesLevel;
}

public class RoundManager : NetworkBehaviour
{
    public static RoundManager Instance;

    public IndoorMapType[] dungeonFlowTypes = new IndoorMapType[0];
    public int currentDungeonType;
    public float scrapValueMultiplier;

    void Awake()
    {
        Instance = this;
    }
}

public class IndoorMapType
{
    public DungeonFlow dungeonFlow;
    public float MapTileSize;
}

public class StartMatchLever : NetworkBehaviour
{
    public bool leverHasBeenPulled;
}

public class GrabbableObject : NetworkBehaviour
{
    public int scrapValue;
    public bool isBeingUsed;

    public void SetScrapValue(int setValueTo)
    {
        scrapValue = setValueTo;
    }

    // Called by the engine when the item spawns.
    public virtual void Start() { }
}

public class ShotgunItem : GrabbableObject { }

public class LungProp : GrabbableObject
{
    public override void Start()
    {
        base.Start();
    }
}

public class KnifeItem : GrabbableObject { }

public class TetraChemicalItem : GrabbableObject
{
    public float charge = 1f;

    // A full charge lasts 22 seconds of use.
    public void Update()
    {
        if(isBeingUsed)
            charge -= Time.deltaTime / 22f;
    }
}

public class EnemyAI : NetworkBehaviour
{
    public GameObject[] allAINodes = new GameObject[0];
    public float mostOptimalDistance;

    public virtual void Start() { }

    // Picks the AI node farthest from pos and keeps its distance in mostOptimalDistance.
    public Transform ChooseFarthestNodeFromPosition(Vector3 pos)
    {
        Transform farthest = null;
        mostOptimalDistance = 0f;
        foreach(GameObject node in allAINodes)
        {
            float distance = Vector3.Distance(pos, node.transform.position);
            if(farthest == null || distance > mostOptimalDistance)
            {
                farthest = node.transform;
                mostOptimalDistance = distance;
            }
        }
        return farthest;
    }
}

public class NutcrackerEnemyAI : EnemyAI
{
    public ShotgunItem gun;
    int randomSeedNumber;

    public void GrabGun(ShotgunItem gunObject)
    {
        gun = gunObject;
    }

    // Sent by the server to every peer with the seed that this nutcracker's rolls come from.
    public void InitializeNutcrackerValuesClientRpc(int randomSeed)
    {
        randomSeedNumber = randomSeed;
    }
}

public class FlowermanAI : EnemyAI
{
    public bool evadingPlayer;

    public override void Start()
    {
        base.Start();
    }

    // Flees to the farthest node chosen from the player only when it lies more than 5 units away.
    public void AvoidClosestPlayer()
    {
        evadingPlayer = mostOptimalDistance > 5f;
    }
}
