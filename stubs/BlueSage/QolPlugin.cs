// Stand-in for the other mod, BlueSage QoL (written for this project's tests, not the real mod):
// a plug-in that only binds its avatar styles switch, which Outfit Slots reads.
using BepInEx;

namespace BlueSage
{
    [BepInPlugin("com.bluesage.ontogether.qoltweaks.beta", "BlueSage QoL", "0.9.0")]
    public class QolPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Config.Bind("Avatar Styles", "EnableExtendedAvatarStyles", false,
                "Adds style slots 4-9 to the outfit screen.");
        }
    }
}
