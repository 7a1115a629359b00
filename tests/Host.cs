using LegalCompany;
using UnityEngine;

// Does the loader's part once for the whole run: Harmony's patches are process-wide, so the
// plugin is loaded a single time, as BepInEx loads it.
static class Host
{
    static Plugin plugin;

    public static void LoadPlugin()
    {
        if(plugin == null)
            plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    }
}
