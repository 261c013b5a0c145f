/*
 * Harmony patches link the slot store to the game's save data and customization screen. Loaded
 * save data goes through Slots.Inflate. Each save or backup write is wrapped with Slots.Deflate
 * before it and Slots.Restore after it, whether or not the write threw, and a successful main save
 * also saves the store. While the mod is active, the current outfit's getter and setter go to the
 * store for mod slots. The style dropdown hooks forward to Dropdown, and the input hook drops
 * clicks made over the panel.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace OutfitSlots
{
    [HarmonyPatch(typeof(DataManager), "LoadZipDataStatus")]
    internal static class LoadSavePatch
    {
        private static void Postfix(ref PlayerDataZip playerData) { Slots.Inflate(playerData); }
    }

    [HarmonyPatch(typeof(DataManager), "LoadPlayerData")]
    internal static class LoadedPatch
    {
        private static void Postfix(DataManager __instance)
        {
            // The window and the backup patch read the DataManager recorded here.
            Game.Data = __instance;
            PlayerDataZip zip = __instance.PlayerDataZip;
            if (Slots.Active && zip != null)
                Plugin.Log.LogInfo("Wearing outfit " + Slots.Label(zip, zip.SelectedStyleIndex) + ".");
        }
    }

    [HarmonyPatch]
    internal static class WriteSavePatch
    {
        /// <summary>
        /// Carries Deflate's result from Prefix to Finalizer of the same save call.
        /// </summary>
        private static Slots.Saved _saved;

        private static IEnumerable<MethodBase> TargetMethods()
        {
            yield return AccessTools.Method(typeof(DataManager), "SavePlayerZipData");
            yield return AccessTools.Method(typeof(DataManager), "SaveOldPlayerZipData");
        }

        private static void Prefix(DataManager __instance)
        {
            _saved = Slots.Deflate(__instance.PlayerDataZip);
        }

        /// <summary>
        /// Harmony runs a finalizer even when the original throws. Because this one returns void,
        /// the exception is still thrown after Restore.
        /// </summary>
        private static void Finalizer(DataManager __instance, MethodBase __originalMethod, Exception __exception)
        {
            Slots.Restore(_saved);
            _saved = null;
            // Only a successful main save writes the store; the old-format save never does.
            if (__exception == null && __originalMethod.Name == "SavePlayerZipData") Slots.SaveStore(__instance.PlayerDataZip);
        }
    }

    [HarmonyPatch]
    internal static class WriteBackupPatch
    {
        private static Slots.Saved _saved;

        private static MethodBase TargetMethod()
        {
            // SaveBackupZipData is an iterator, so the patch targets its MoveNext, and Deflate and
            // Restore wrap each step of it.
            return AccessTools.EnumeratorMoveNext(AccessTools.Method(typeof(DataManager), "SaveBackupZipData"));
        }

        private static void Prefix()
        {
            DataManager data = Game.Data;
            // With no save data loaded yet, Restore is given null.
            _saved = data != null ? Slots.Deflate(data.PlayerDataZip) : null;
        }

        private static void Finalizer()
        {
            Slots.Restore(_saved);
            _saved = null;
        }
    }

    [HarmonyPatch(typeof(PlayerDataZip), "CurrentCustomizationDataIDs", MethodType.Getter)]
    internal static class GetOutfitPatch
    {
        private static bool Prefix(PlayerDataZip __instance, ref CustomizationDataIDs3 __result)
        {
            int slot = __instance.SelectedStyleIndex;
            // Returning true runs the game's own getter; returning false skips it and uses
            // __result.
            if (!Slots.Active || !Slots.IsModSlot(slot)) return true;
            __result = Slots.OutfitFor(__instance, slot);
            return false;
        }
    }

    [HarmonyPatch(typeof(PlayerDataZip), "CurrentCustomizationDataIDs", MethodType.Setter)]
    internal static class SetOutfitPatch
    {
        private static bool Prefix(PlayerDataZip __instance, CustomizationDataIDs3 value)
        {
            int slot = __instance.SelectedStyleIndex;
            // Game slots, and everything while the mod is off, go to the game's own setter.
            if (!Slots.Active || !Slots.IsModSlot(slot)) return true;
            Slots.SetOutfitFor(__instance, slot, value);
            return false;
        }
    }

    [HarmonyPatch(typeof(CustomizationUIController), "Start")]
    internal static class CustomizationStartPatch
    {
        private static void Postfix(CustomizationUIController __instance) { Game.Customization = __instance; }
    }

    [HarmonyPatch(typeof(CustomizationUIController), "InitStyleDropdown")]
    internal static class StyleListPatch
    {
        private static void Prefix(CustomizationUIController __instance)
        {
            if (!Slots.Active) return;
            try { Dropdown.Prepare(__instance); }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }

        /// <summary>
        /// Fit checks Slots.Active itself, so this postfix runs whether or not the mod is on.
        /// </summary>
        private static void Postfix(CustomizationUIController __instance) { StyleNumberPatch.Fit(__instance); }
    }

    [HarmonyPatch(typeof(CustomizationUIController), "ButtonSelectStyle")]
    internal static class StyleNumberPatch
    {
        private static void Postfix(CustomizationUIController __instance) { Fit(__instance); }

        internal static void Fit(CustomizationUIController screen)
        {
            if (!Slots.Active) return;
            try { Dropdown.FitNumber(screen); }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    [HarmonyPatch(typeof(CustomizationUIController), "ButtonOpenStyleDropdown")]
    internal static class OpenStyleListPatch
    {
        private static void Postfix(CustomizationUIController __instance)
        {
            if (!Slots.Active) return;
            try { Dropdown.Opened(__instance); }
            catch (Exception e) { Plugin.Log.LogError(e); }
        }
    }

    [HarmonyPatch(typeof(InputManager), "Update")]
    internal static class InputPatch
    {
        /// <summary>
        /// The delegate is built once from the property's setter and is then called for whichever
        /// InputManager is passed.
        /// </summary>
        private static readonly Action<InputManager, bool> SetMouse0Down = (Action<InputManager, bool>)
            Delegate.CreateDelegate(typeof(Action<InputManager, bool>),
                                    AccessTools.PropertySetter(typeof(InputManager), "IsMouseButton0Down"));

        private static void Postfix(InputManager __instance)
        {
            // Running after the game reads input, this clears the button press, so clicks on the
            // panel don't reach the game.
            if (OutfitWindow.IsMouseOver) SetMouse0Down(__instance, false);
        }
    }
}
