/*
 * Binds five BepInEx config entries: the total slot count, the key that toggles the quick-swap
 * window, two display choices and a debug switch. Each Bind reads the value saved in the given
 * config file, or creates the entry with its default when it is missing. Every entry is readonly
 * and set once, in the constructor, so a Settings object must be built before any entry's Value is
 * read.
 */
using BepInEx.Configuration;
using UnityEngine;

namespace OutfitSlots
{
    // The settings, as BepInEx config.
    internal sealed class Settings
    {
        public readonly ConfigEntry<int> SlotCount;
        public readonly ConfigEntry<KeyCode> ToggleKey;
        public readonly ConfigEntry<bool> CloseAfterSwap;
        public readonly ConfigEntry<bool> ShowIcon;
        public readonly ConfigEntry<bool> DebugLog;

        public Settings(ConfigFile config)
        {
            // The default of 30 is the most Slots allows. AcceptableValueRange keeps the value
            // within 4 to 30, and Slots.SetTotal applies the same bounds on its own, so a 2 still
            // becomes 4.
            SlotCount = config.Bind("Slots", "Count", Slots.Most,
                new ConfigDescription(
                    "How many outfit slots you have in all, from 4 to 30. The game's"
                    + " own 3 are counted, so 9 means slots 1-9. Restart the game after"
                    + " changing it. If you lower it, the outfits in the slots above it"
                    + " stay in OutfitSlots.json and are back when you raise it again.",
                    new AcceptableValueRange<int>(Slots.GameSlots + 1, Slots.Most)));
            ToggleKey = config.Bind("Keys", "ToggleKey", KeyCode.F2,
                "Opens and closes the quick-swap window.");
            CloseAfterSwap = config.Bind("Display", "CloseAfterSwap", false,
                "Close the quick-swap window after you pick an outfit.");
            ShowIcon = config.Bind("Display", "ShowIcon", true,
                "Show a shirt icon in the row of mod icons at the bottom-right"
                + " (in a world). Clicking it opens and closes the quick-swap"
                + " window, and right-clicking it puts on your next outfit.");
            DebugLog = config.Bind("Debug", "DebugLog", false,
                "Write the layout of the outfit screen's style list to the BepInEx"
                + " log the first time it opens, for fixing where the extra rows go.");
        }
    }
}
