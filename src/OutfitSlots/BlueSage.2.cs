using System;
using System.Collections.Generic;
using System.Globalization;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;

namespace OutfitSlots
{
    /// <summary>
    ///     Reads the settings and the saved style slots of the BlueSage QoL mod.
    /// </summary>
    internal static class BlueSage
    {
        private static readonly ConfigDefinition SlotsSetting =
            new ConfigDefinition("Avatar Styles", "EnableExtendedAvatarStyles");

        /// <summary>BlueSage QoL's settings file.</summary>
        public static string SettingsFile => System.IO.Path.Combine(Paths.ConfigPath, "com.bluesage.ontogether.qoltweaks.beta.cfg");

        private static string StylesFile => System.IO.Path.Combine(Paths.ConfigPath, "com.bluesage.ontogether.qol-avatar-styles.cfg");

        /// <summary>
        ///     True when a loaded BlueSage plugin has its extended avatar styles setting switched on.
        /// </summary>
        public static bool SlotsOn()
        {
            // Any loaded plugin whose GUID starts with "com.bluesage." counts, but only if it has
            // already bound this section and key as a bool.
            foreach (PluginInfo info in Chainloader.PluginInfos.Values)
            {
                if (info?.Instance == null ||
                    info.Metadata == null ||
                    !info.Metadata.GUID.StartsWith("com.bluesage.", StringComparison.Ordinal) ||
                    !info.Instance.Config.TryGetEntry(SlotsSetting, out ConfigEntry<bool> setting) ||
                    !setting.Value)
                {
                    continue;
                }

                return true;
            }

            return false;
        }

        /// <summary>
        ///     Copies the names and outfits of BlueSage's style slots 4-9 into the store, and
        ///     returns how many slots had either.
        /// </summary>
        public static int ImportSlots(OutfitStore store)
        {
            // Without that file nothing is imported and zero is returned.
            if (!System.IO.File.Exists(StylesFile))
                return 0;

            int count = 0;
            try
            {
                // The file isn't saved when it is opened, and SaveOnConfigSet is off, so binding
                // the entries below never writes the other mod's file.
                ConfigFile bs = new ConfigFile(StylesFile, false) { SaveOnConfigSet = false };
                for (int style = Slots.VanillaCount; style < Slots.Count; style++)
                {
                    string section = "Style " + (style + 1);
                    // A missing entry reads as "", the default given here.
                    string name = bs.Bind<string>(section, "Name", "", (ConfigDescription)null).Value ?? "";
                    string payload = bs.Bind<string>(section, "Payload", "", (ConfigDescription)null).Value ?? "";
                    CustomizationDataIDs3 outfit = ParsePayload(payload);
                    if (outfit == null && payload.Trim().Length > 0)
                        Plugin.Log.LogWarning($"BlueSage's style slot {style + 1} couldn't be read, so only its name was copied.");

                    // Every slot 4-9 is set, even to an empty name and a null outfit, so the
                    // import replaces whatever the store held.
                    store.SetName(style, name.Trim());
                    store.SetOutfit(style, outfit);

                    // A slot with only a name, or only an outfit, still counts.
                    if (outfit != null || name.Trim().Length > 0)
                        count++;
                }
            }
            catch (Exception e)
            {
                // Slots copied before the error are kept.
                Plugin.Log.LogError($"Couldn't read BlueSage's style slots from {StylesFile}: {e}");
            }

            return count;
        }

        /// <summary>
        ///     Reads a BlueSage style payload: "BSAS1", the full-body flag, the appearance parts
        ///     and the outfit parts, separated by semicolons. Null if any of it can't be read.
        /// </summary>
        private static CustomizationDataIDs3 ParsePayload(string payload)
        {
            // There must be exactly four sections, the first being "BSAS1", so an extra or missing
            // semicolon makes the payload unreadable.
            string[] sections = payload.Trim().Split(';');
            if (sections.Length != 4 || sections[0] != "BSAS1")
                return null;

            // Only "1" means full body, and anything else reads as false.
            CustomizationDataIDs3 outfit = new CustomizationDataIDs3 { IsFullBody = sections[1] == "1" };
            if (!ParseParts(sections[2], outfit.AppearanceToShapeAndColors) ||
                !ParseParts(sections[3], outfit.OutfitToShapeAndColors))
            {
                return null;
            }

            // Every part has to be there for the outfit to be used.
            if (!OutfitStore.IsComplete(outfit))
                return null;

            return outfit;
        }

        private static bool ParseParts<TPart>(string section, Dictionary<TPart, ShapeAndColorsData> into)
            where TPart : struct, Enum
        {
            // Only indexes inside the enum are accepted, and every one of them has to appear.
            int count = Enum.GetValues(typeof(TPart)).Length;

            HashSet<int> seen = new HashSet<int>();
            // Each part is "index:shape:colours", so "2:7:1,4" gives part 2, shape 7 and colours 1
            // and 4. An empty section splits into one empty part, which fails.
            foreach (string part in section.Split('|'))
            {
                string[] values = part.Split(':');
                if (values.Length != 3 ||
                    !int.TryParse(values[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int index) ||
                    !int.TryParse(values[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out int shape) ||
                    index < 0 || index >= count)
                {
                    return false;
                }

                List<int> colours = new List<int>();
                // An empty colour list is allowed, so "2:7:" gives no colours.
                foreach (string value in values[2].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    if (!int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out int colour))
                        return false;

                    colours.Add(colour);
                }

                into[(TPart)Enum.ToObject(typeof(TPart), index)] = new ShapeAndColorsData(shape, colours);
                // A repeated index overwrites the earlier one and is counted once, so it can't
                // stand in for a missing part.
                seen.Add(index);
            }

            // A part the payload left out makes the whole outfit unreadable.
            return seen.Count == count;
        }
    }
}
