// Replacement for BepInEx's PluginInfo: what the loader records about each loaded plug-in.
namespace BepInEx
{
    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }

        public BaseUnityPlugin Instance { get; internal set; }
    }
}
