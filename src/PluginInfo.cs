/*
 * Public compile-time constants for the plugin's name, identifier and version.
 */
namespace LegalCompany
{
    public static class PluginInfo
    {
        public const string PLUGIN_GUID = "LegalCompany";
        public const string PLUGIN_NAME = "LegalCompany";
        public const string PLUGIN_VERSION = "0.0.0";
    }
}
