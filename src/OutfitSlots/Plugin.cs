/*
 * Starts the mod. It reads settings and the slot count, and loads the store and sets Slots.Active
 * only when the other mod's style slots are off. All patches are applied either way, and the
 * patched methods check Slots.Active. If PatchAll fails, the mod is switched off and whatever was
 * already patched is removed. The host object for OutfitWindow is always created, so the icon and
 * the off-notice still appear. The closing messages report the slot range and any outfits kept
 * above Count.
 */
using System;
using BepInEx;
using BepInEx.Logging;
using HarmonyLib;
using PeldaDex.Shared;
using UnityEngine;

namespace OutfitSlots
{
    [BepInPlugin(PluginGuid, PluginName, PluginVersion)]
    // Load after BlueSage QoL, whose avatar styles do what this mod does - if both are on, this
    // one stands down.
    [BepInDependency("com.bluesage.ontogether.qoltweaks.beta", BepInDependency.DependencyFlags.SoftDependency)]
    public class Plugin : BaseUnityPlugin
    {
        public const string PluginGuid    = "cylatec.ontogether.outfitslots";
        public const string PluginName    = "Outfit Slots";
        public const string PluginVersion = "0.2.0";

        internal static ManualLogSource Log;
        internal static Settings Settings;

        private Harmony _harmony;
        private GameObject _host;

        private void Awake()
        {
            Log = Logger;
            // Settings must exist first, because the slot count comes from them.
            Settings = new Settings(Config);
            Slots.SetTotal(Settings.SlotCount.Value);

            // While the other mod's slots are on, the store file isn't read and no import happens.
            if (BlueSage.SlotsOn())
            {
                Log.LogWarning("BlueSage QoL's own style slots 4-9 are on, so Outfit Slots stays off: both " +
                    "change the same part of the game. Set EnableExtendedAvatarStyles = false in " + BlueSage.SettingsFile + " " +
                    "(or switch them off in BlueSage's menu) and restart the game to use Outfit Slots.");
            }
            else
            {
                Slots.Store.Load();
                Slots.Active = true;
            }

            _harmony = new Harmony(PluginGuid);
            try
            {
                _harmony.PatchAll();
            }
            catch (Exception e)
            {
                Slots.Active = false;
                // This removes any patches applied before the failure.
                _harmony.UnpatchAll(_harmony.Id);
                Log.LogError("Outfit Slots couldn't hook into the game (has it been updated?), so it's off: " + e);
            }

            // This is outside the try, so it runs even when the mod's own patches failed.
            IconBar.Patch();

            _host = new GameObject("OutfitSlots");
            // The host survives scene loads and stays out of the hierarchy and scene saving.
            _host.hideFlags = HideFlags.HideAndDontSave;
            DontDestroyOnLoad(_host);
            _host.AddComponent<OutfitWindow>();

            ShellCommands.Register();

            if (Slots.Active)
            {
                Log.LogInfo(PluginName + " " + PluginVersion + " loaded. Slots " + Slots.Range + " are in the outfit screen's " +
                    "style list, and " + Settings.ToggleKey.Value + " opens the quick-swap window. Saved in " + Slots.Store.FilePath + ".");

                int kept = Slots.Store.KeptAbove();
                if (kept > 0)
                    Log.LogInfo(kept + " more outfit" + (kept == 1 ? " is" : "s are") + " kept in slots above " + Slots.Total + ". " +
                        "Raise Count in the settings file to get to them.");
                // SelectedSlot is zero-based, so with Count 10 a saved index of 14 is reported as
                // slot 15.
                if (Slots.Store.SelectedSlot >= Slots.Total)
                    Log.LogInfo("You had slot " + (Slots.Store.SelectedSlot + 1) + " on, which is above Count (" + Slots.Total + "), " +
                        "so you start in the last of slots 1-3 you wore.");
            }
        }

        private void OnDestroy()
        {
            // Destroying the host also destroys OutfitWindow, whose OnDestroy removes the click
            // blocker.
            if (_host != null) Destroy(_host);
        }
    }
}
