// Stand-in for DunGen, the game's interior generator, which is not on these machines: a runtime
// dungeon generates with its generator, whose length multiplier scales the interior.
using UnityEngine;

namespace DunGen
{
    public class DungeonGenerator
    {
        public float LengthMultiplier = 1f;
    }

    public class RuntimeDungeon : MonoBehaviour
    {
        public DungeonGenerator Generator = new DungeonGenerator();

        public void Generate()
        {
            // The stand-in lays no tiles: the game builds the interior from Generator's settings,
            // LengthMultiplier among them, at this point.
        }
    }
}

namespace DunGen.Graph
{
    public class DungeonFlow : ScriptableObject { }
}
