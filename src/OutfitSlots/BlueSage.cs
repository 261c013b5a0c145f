/*
 * Reads another mod's configuration in two ways. SlotsOn asks each loaded plugin whose GUID starts
 * with com.bluesage. whether its extended avatar styles setting is true. ImportSlots reads that
 * mod's styles file without saving it back and copies sections Style 4 to Style 9 into OutfitStore
 * slots 3 to 8. Each style's payload is parsed by ParsePayload and ParseParts, and a payload that
 * doesn't parse completely becomes a null outfit, so only the name is copied. Plugin.Awake calls
 * SlotsOn, and OutfitStore.Load calls ImportSlots only when its own file doesn't exist yet.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace OutfitSlots
{
    /// <summary>
    /// BlueSage QoL, whose avatar styles also add outfit slots. This mod stays off while they
    /// are on, and can copy their style slots the first time it runs.
    /// </summary>
    internal static class BlueSage
    {
        /// <summary>
        /// The import loop runs over slots 3 to 8, which are the sections Style 4 to Style 9.
        /// </summary>
        private const int Total = 9;

        private static readonly ConfigDefinition SlotsSetting =
            new ConfigDefinition("Avatar Styles", "EnableExtendedAvatarStyles");

        public static string SettingsFile
        {
            get { return Path.Combine(Paths.ConfigPath, "com.bluesage.ontogether.qoltweaks.beta.cfg"); }
        }

        private static string StylesFile
        {
            get { return Path.Combine(Paths.ConfigPath, "com.bluesage.ontogether.qol-avatar-styles.cfg"); }
        }

        /// <summary>
        /// Whether BlueSage's extended avatar styles are switched on in the config of any loaded
        /// BlueSage plugin.
        /// </summary>
        public static bool SlotsOn()
        {
            foreach (PluginInfo info in Chainloader.PluginInfos.Values)
            {
                // Plugins that have no instance yet are skipped, because their Config can't be
                // asked.
                if (info?.Instance == null || info.Metadata == null) continue;
                if (!info.Metadata.GUID.StartsWith("com.bluesage.", StringComparison.Ordinal)) continue;

                ConfigEntry<bool> entry;
                // TryGetEntry finds the setting only once that plugin has bound it. The soft
                // dependency on Plugin makes the chainloader start that plugin first when it is
                // installed.
                if (info.Instance.Config.TryGetEntry(SlotsSetting, out entry) && entry.Value) return true;
            }
            return false;
        }

        /// <summary>
        /// Copies BlueSage's style slots 4-9 into this mod's slots of the same number, leaving
        /// their file as it was. Returns how many slots had a name or an outfit.
        /// </summary>
        public static int ImportSlots(OutfitStore store)
        {
            // With no styles file, the store is left untouched and nothing counts as imported.
            if (!File.Exists(StylesFile)) return 0;

            int imported = 0;
            try
            {
                // The false argument and SaveOnConfigSet = false mean that Bind adds any missing
                // entries in memory only, so the other mod's file is never rewritten.
                var file = new ConfigFile(StylesFile, false) { SaveOnConfigSet = false };
                for (int slot = Slots.GameSlots; slot < Total; slot++)
                {
                    string section = "Style " + (slot + 1);

                    string name = file.Bind(section, "Name", "").Value ?? "";
                    string payload = file.Bind(section, "Payload", "").Value ?? "";
                    CustomizationDataIDs3 outfit = ParsePayload(payload);
                    // The warning appears only when the payload was non-blank but didn't parse; a
                    // blank payload gives an empty slot silently.
                    if (outfit == null && payload.Trim().Length > 0)
                        Plugin.Log.LogWarning("BlueSage's style slot " + (slot + 1) +
                            " couldn't be read, so only its name was copied.");

                    // The slot is overwritten even when both name and outfit are empty, but only
                    // slots with one of them are counted.
                    store.SetName(slot, name.Trim());
                    store.SetOutfit(slot, outfit);
                    if (outfit != null || name.Trim().Length > 0) imported++;
                }
            }
            catch (Exception e)
            {
                // If this throws partway, the slots already copied stay in the store and the count
                // so far is returned.
                Plugin.Log.LogError("Couldn't read BlueSage's style slots from " + StylesFile + ": " + e);
            }
            return imported;
        }

        /// <summary>
        /// BlueSage's string for one outfit: "BSAS1;" followed by full-body (1 or 0), the
        /// appearance parts and the outfit parts, separated by semicolons. Returns null unless
        /// the outfit is complete.
        /// </summary>
        private static CustomizationDataIDs3 ParsePayload(string payload)
        {
            // Colours are separated by commas and parts by '|', so a valid payload has exactly
            // three semicolons, as in "BSAS1;1;a|b;c|d".
            string[] parts = payload.Trim().Split(';');
            if (parts.Length != 4 || parts[0] != "BSAS1") return null;

            // Any value other than "1", including garbage, means not full body.
            var outfit = new CustomizationDataIDs3 { IsFullBody = parts[1] == "1" };
            if (!ParseParts(parts[2], outfit.AppearanceToShapeAndColors)) return null;
            if (!ParseParts(parts[3], outfit.OutfitToShapeAndColors)) return null;
            // This is the same rule OutfitStore.Load applies to saved outfits.
            if (!OutfitStore.IsComplete(outfit)) return null;
            return outfit;
        }

        /// <summary>
        /// Reads parts written as "part:shape:colour,colour" and separated by '|'. Succeeds only
        /// when every part of the enum was read.
        /// </summary>
        private static bool ParseParts<TPart>(string section, Dictionary<TPart, ShapeAndColorsData> into)
            where TPart : struct, Enum
        {
            // Part numbers are accepted from 0 to total minus 1 and turned into enum values by
            // number; for example, an enum with five values accepts 0 to 4.
            int total = Enum.GetValues(typeof(TPart)).Length;
            var seen = new HashSet<int>();
            // An empty piece, such as one from a trailing '|', fails the three-field check and so
            // fails the whole section.
            foreach (string one in section.Split('|'))
            {
                string[] bits = one.Split(':');
                int part, shape;
                if (bits.Length != 3 || !int.TryParse(bits[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out part) ||
                    !int.TryParse(bits[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out shape) ||
                    part < 0 || part >= total) return false;

                var colours = new List<int>();
                // RemoveEmptyEntries turns "3:2:" into an empty colour list and "1,,2" into the
                // list 1, 2.
                foreach (string colour in bits[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int value;
                    if (!int.TryParse(colour, NumberStyles.Integer, CultureInfo.InvariantCulture, out value)) return false;
                    colours.Add(value);
                }
                into[(TPart)Enum.ToObject(typeof(TPart), part)] = new ShapeAndColorsData(shape, colours);
                seen.Add(part);
            }
            return seen.Count == total;
        }
    }
}
