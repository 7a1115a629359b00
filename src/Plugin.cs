/*
 * Plugin entry point: when loaded, it exposes its logger to the patches and applies every Harmony
 * patch in this assembly under the plugin identifier.
 */
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;

namespace LegalCompany
{
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    public class Plugin : BaseUnityPlugin
    {
        private const string PLUGIN_GUID = "misavex.lethalcompany.legalcompany";
        private const string PLUGIN_NAME = "Legal Company";
        private const string PLUGIN_VERSION = "0.0.0";

        internal static ManualLogSource Logger;

        private void Awake()
        {
            // Set before PatchAll, because the transpiler logs through this field while patching.
            Logger = base.Logger;

            Harmony harmony = new Harmony(PLUGIN_GUID);
            harmony.PatchAll();

            Logger.LogInfo($"Legal Company v{PLUGIN_VERSION} loaded");
        }
    }
}
