/*
 * Keeps a name and an outfit for each extra slot, storing slot N at array index N minus 3, and
 * saves them as indented JSON with one-based slot numbers. Load runs once at start. With no file,
 * it fills slots 3 to 8 from the other mod's style file and writes the result. Otherwise it reads
 * the file, clamps the remembered selections and leaves out incomplete outfits. SaveIfChanged
 * rebuilds the whole text and writes only when it differs from the text last read or written. If
 * reading fails, the file is copied to a .bad file, and whatever was read before the failure is
 * kept.
 */
using System;
using System.Collections.Generic;
using System.IO;
using BepInEx;
using Newtonsoft.Json;

namespace OutfitSlots
{
    /// <summary>
    /// The slots the mod keeps on top of the game's own three: a name for each slot and the
    /// outfit itself, saved to OutfitSlots.json.
    /// </summary>
    internal sealed class OutfitStore
    {
        /// <summary>
        /// With FirstSlot, this covers zero-based game slots 3 to 29, which the file and messages
        /// show as 4 to 30.
        /// </summary>
        private const int Count = Slots.Most - FirstSlot;
        /// <summary>
        /// Every accessor subtracts this, so any slot below 3 or above 29 throws
        /// IndexOutOfRangeException.
        /// </summary>
        private const int FirstSlot = Slots.GameSlots;

        /// <summary>
        /// Zero-based in memory and one-based in the file; Load clamps it to 0 through 29.
        /// </summary>
        public int SelectedSlot;
        /// <summary>
        /// Zero-based and clamped by Load to 0 through 2, one of the game's own slots.
        /// </summary>
        public int GameSlot;

        /// <summary>
        /// This stays null until a full read or a write succeeds, so the first SaveIfChanged always
        /// writes.
        /// </summary>
        private string _written;

        private readonly string[] _names = new string[Count];
        private readonly CustomizationDataIDs3[] _outfits = new CustomizationDataIDs3[Count];

        public string FilePath { get; } = Path.Combine(Paths.ConfigPath, "OutfitSlots.json");

        /// <summary>
        /// Filling with empty strings makes untouched slots serialise as "" rather than null.
        /// </summary>
        public OutfitStore() { for (int i = 0; i < Count; i++) _names[i] = ""; }

        public string Name(int slot) { return _names[slot - FirstSlot] ?? ""; }

        public void SetName(int slot, string name) { _names[slot - FirstSlot] = name ?? ""; }

        /// <summary>Whatever is kept in a slot. Null means no outfit.</summary>
        public CustomizationDataIDs3 Outfit(int slot) { return _outfits[slot - FirstSlot]; }

        public void SetOutfit(int slot, CustomizationDataIDs3 outfit) { _outfits[slot - FirstSlot] = outfit; }

        /// <summary>
        /// How many outfits are kept in slots at or above <see cref="Slots.Total"/>, which stay
        /// unreachable until the count is raised.
        /// </summary>
        public int KeptAbove()
        {
            int kept = 0;
            // For example, with Slots.Total at 10 and outfits in slots 12 and 20, the loop checks
            // slots 10 to 29 and returns 2.
            for (int slot = Slots.Total; slot < FirstSlot + Count; slot++) if (Outfit(slot) != null) kept++;
            return kept;
        }

        public void Load()
        {
            if (!File.Exists(FilePath))
            {
                // The import overwrites slots 3 to 8 in this store.
                int imported = BlueSage.ImportSlots(this);
                if (imported > 0)
                    Plugin.Log.LogInfo("Copied " + imported + " outfits from BlueSage QoL's style slots 4-9. " +
                        "BlueSage's own file is left as it was.");
                // This writes even when nothing was imported, so the file exists and the next
                // start reads it instead of importing again.
                SaveIfChanged();
                return;
            }

            try
            {
                string text = File.ReadAllText(FilePath);
                var file = JsonConvert.DeserializeObject<OutfitFile>(text);
                if (file == null) return;

                // The file is one-based. A saved 31 becomes 30 and is clamped to 29, and a saved 0
                // becomes -1 and is clamped to 0.
                SelectedSlot = Clamp(file.SelectedSlot - 1, 0, FirstSlot + Count - 1);
                GameSlot = Clamp(file.GameSlot - 1, 0, FirstSlot - 1);

                foreach (var saved in file.Slots ?? new List<SavedSlot>())
                {
                    int slot = saved != null ? saved.Slot - 1 : -1;
                    if (!Slots.IsStoredSlot(slot)) continue;
                    SetName(slot, saved.Name);
                    // A null outfit simply leaves the slot empty. An incomplete one is skipped,
                    // but the name set above is kept.
                    if (saved.Outfit != null && !IsComplete(saved.Outfit))
                    {
                        Plugin.Log.LogWarning("Slot " + (slot + 1) + "'s outfit in " + FilePath +
                            " is missing parts, so the slot starts empty.");
                        continue;
                    }
                    SetOutfit(slot, saved.Outfit);
                }

                // This is reached only after every slot was read, so a failed read leaves _written
                // null, and the next save replaces the file; the original survives only in the
                // .bad copy.
                _written = text;
            }
            catch (Exception e)
            {
                string broken = FilePath + ".bad";
                Plugin.Log.LogError("Couldn't read " + FilePath + ", so it was copied to " + broken + ": " + e.Message);
                // The copy overwrites any earlier .bad file, and a failed copy is only logged.
                try { File.Copy(FilePath, broken, true); } catch (Exception e2) { Plugin.Log.LogError(e2); }
            }
        }

        public void SaveIfChanged()
        {
            try
            {
                var file = new OutfitFile
                {
                    SelectedSlot = SelectedSlot + 1,
                    GameSlot = GameSlot + 1,
                };
                for (int slot = FirstSlot; slot < FirstSlot + Count; slot++)
                {
                    // Slots below Slots.Total are always written, even when empty. Higher slots
                    // are written only when they hold a name or an outfit, so lowering Count keeps
                    // their outfits. With Total 10, slots 3 to 9 always appear and slot 15 only if
                    // it is used.
                    if (slot < Slots.Total || Name(slot).Length > 0 || Outfit(slot) != null)
                        file.Slots.Add(new SavedSlot { Slot = slot + 1, Name = Name(slot), Outfit = Outfit(slot) });
                }

                string text = JsonConvert.SerializeObject(file, Formatting.Indented);
                // The compared text also holds SelectedSlot and GameSlot, so changing only the
                // selection still causes a write.
                if (text == _written) return;
                File.WriteAllText(FilePath, text);
                _written = text;
            }
            catch (Exception e) { Plugin.Log.LogError("Couldn't save outfit slots to " + FilePath + ": " + e); }
        }

        /// <summary>
        /// Whether an outfit has every appearance part and every garment, each with its colours.
        /// </summary>
        public static bool IsComplete(CustomizationDataIDs3 outfit)
        {
            if (outfit?.AppearanceToShapeAndColors == null || outfit.OutfitToShapeAndColors == null) return false;
            // Every enum value must have an entry, not just the ones the outfit happens to use.
            foreach (AppearanceType part in Enum.GetValues(typeof(AppearanceType)))
            {
                ShapeAndColorsData data;
                if (!outfit.AppearanceToShapeAndColors.TryGetValue(part, out data) || data.ColorIndexes == null) return false;
            }
            foreach (OutfitType part in Enum.GetValues(typeof(OutfitType)))
            {
                ShapeAndColorsData data;
                if (!outfit.OutfitToShapeAndColors.TryGetValue(part, out data) || data.ColorIndexes == null) return false;
            }
            return true;
        }

        private static int Clamp(int value, int min, int max) { return value < min ? min : (value > max ? max : value); }

        /// <summary>
        /// What gets written to OutfitSlots.json.
        /// </summary>
        private sealed class OutfitFile
        {
            /// <summary>
            /// Written for every save but never read back by Load.
            /// </summary>
            public int Version = 1;
            /// <summary>
            /// Defaults of 1 mean a file that lacks these fields loads as slot 0.
            /// </summary>
            public int SelectedSlot = 1;
            public int GameSlot = 1;
            public List<SavedSlot> Slots = new List<SavedSlot>();
        }

        private sealed class SavedSlot
        {
            public int Slot;
            public string Name = "";
            public CustomizationDataIDs3 Outfit;
        }
    }
}
