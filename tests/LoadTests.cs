/*
 * Checks that loading the plugin puts a Harmony patch owned by its GUID, read from the BepInPlugin
 * attribute, on each of the ten game methods it hooks. GetPatchInfo gives null for an unpatched
 * method. The empty fallback turns that case into a failed Contains rather than a null reference.
 */
using System.Linq;
using System.Reflection;
using BepInEx;
using HarmonyLib;
using LegalCompany;
using Xunit;

[Collection("Plugin")]
public class LoadTests
{
    [Fact]
    public void EveryHookedMethodCarriesAPatchOwnedByThePlugin()
    {
        World.LoadPlugin();
        string guid = typeof(Plugin).GetCustomAttribute<BepInPlugin>().GUID;
        MethodBase[] hooked =
        {
            AccessTools.Method(typeof(StartOfRound), "Start"),
            AccessTools.Method(typeof(NutcrackerEnemyAI), "GrabGun"),
            AccessTools.Method(typeof(NutcrackerEnemyAI), "InitializeNutcrackerValuesClientRpc"),
            AccessTools.Method(typeof(LungProp), "Start"),
            AccessTools.Method(typeof(GrabbableObject), "Start"),
            AccessTools.Method(typeof(TetraChemicalItem), "Update"),
            AccessTools.Method(typeof(DunGen.RuntimeDungeon), "Generate"),
            AccessTools.Method(typeof(FlowermanAI), "Start"),
            AccessTools.Method(typeof(EnemyAI), "ChooseFarthestNodeFromPosition"),
            AccessTools.Method(typeof(FlowermanAI), "AvoidClosestPlayer"),
        };
        foreach(MethodBase method in hooked)
            Assert.Contains(guid, Harmony.GetPatchInfo(method)?.Owners ?? Enumerable.Empty<string>());
    }
}
