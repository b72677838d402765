/*
 * Holds the plugin's version string as a compile-time constant.
 */
namespace DeepNorthStaffVisuals
{
    internal static class PluginInfo
    {
        public const string Version = "1.0.1";
    }
}
