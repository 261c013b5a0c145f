using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace OutfitSlots
{
    /// <summary>The outfits in slots 4-9. Counting from zero: slot n is index n - 3.</summary>
    internal sealed class OutfitStore
    {
        /// <summary>
        /// Slots 4-9 are kept here as six entries. Name, SetName, Outfit and SetOutfit take the
        /// zero-based slot 3-8, and any other slot throws.
        /// </summary>
        private const int Count = 6;

        private readonly string[] _names = new string[Count];
        private readonly CustomizationDataIDs3[] _outfits = new CustomizationDataIDs3[Count];

        /// <summary>The outfit that is meant to be showing. Counting from zero.</summary>
        public int SelectedSlot;

        /// <summary>The outfit that has been told to the rest of the game. Counting from zero.</summary>
        public int GameSlot;

        private string _written;

        public string FilePath { get; } = System.IO.Path.Combine(BepInEx.Paths.ConfigPath, "OutfitSlots.json");

        public OutfitStore()
        {
            // Names start as "" rather than null, so every slot saves a name string.
            for (int i = 0; i < Count; i++)
                _names[i] = "";
        }

        public string Name(int slot) => _names[slot - 3] ?? "";

        public void SetName(int slot, string name) { _names[slot - 3] = name ?? ""; }

        /// <summary>An empty slot is null.</summary>
        public CustomizationDataIDs3 Outfit(int slot) => _outfits[slot - 3];

        public void SetOutfit(int slot, CustomizationDataIDs3 outfit) { _outfits[slot - 3] = outfit; }

        /// <summary>A file that can't be read is logged and copied aside with a .bad ending.</summary>
        public void Load()
        {
            if (!System.IO.File.Exists(FilePath))
            {
                // With no file yet, the other mod's slots are imported. The save below writes the
                // file even when nothing was imported, so the import is never tried again.
                int imported = BlueSage.ImportSlots(this);
                if (imported > 0)
                    Plugin.Log.LogInfo($"Copied {imported} outfits from BlueSage QoL's style slots 4-9. " +
                                       "BlueSage's own file is left as it was.");
                SaveIfChanged();
                return;
            }

            try
            {
                string json = System.IO.File.ReadAllText(FilePath);
                OutfitFile file = JsonConvert.DeserializeObject<OutfitFile>(json);
                // A file holding only null leaves _written unset, so the next save replaces it.
                if (file == null) return;

                // The file counts from one: a SelectedSlot of 5 becomes 4 here, and 0 or less
                // becomes 0.
                SelectedSlot = Clamp(file.SelectedSlot - 1, 0, Slots.Count - 1);
                GameSlot = Clamp(file.GameSlot - 1, 0, Slots.VanillaCount - 1);

                // An entry is only used if it names one of the six slots. One that doesn't is left
                // out rather than kept around, so a name or an outfit can't end up in the wrong slot.
                foreach (SavedSlot entry in file.Slots ?? new List<SavedSlot>())
                {
                    int slot = entry != null ? entry.Slot - 1 : -1;
                    if (!Slots.IsModSlot(slot))
                        continue;

                    SetName(slot, entry.Name);
                    // A null outfit is kept as an empty slot. An incomplete one is dropped, but
                    // the name set above stays.
                    if (entry.Outfit != null && !IsComplete(entry.Outfit))
                    {
                        Plugin.Log.LogWarning($"Slot {slot + 1}'s outfit in {FilePath} is missing parts, so the slot starts empty.");
                        continue;
                    }

                    SetOutfit(slot, entry.Outfit);
                }

                // This is the file's own text, so a file formatted differently from what
                // SaveIfChanged writes is rewritten on the next save even with nothing changed.
                _written = json;
            }
            catch (Exception e)
            {
                // _written stays unset after a failed read, so the next save overwrites the
                // unreadable file. This copy keeps it, replacing any earlier .bad file.
                string badPath = FilePath + ".bad";
                Plugin.Log.LogError($"Couldn't read {FilePath}, so it was copied to {badPath}: {e.Message}");
                try
                {
                    System.IO.File.Copy(FilePath, badPath, true);
                }
                catch (Exception copyError)
                {
                    Plugin.Log.LogError(copyError);
                }
            }
        }

        /// <summary>Writes the file, but only when its contents have changed since the last read or write.</summary>
        public void SaveIfChanged()
        {
            try
            {
                OutfitFile file = new OutfitFile
                {
                    SelectedSlot = SelectedSlot + 1,
                    GameSlot = GameSlot + 1,
                };
                // Zero-based slots 3-8 are written as 4-9.
                for (int slot = Slots.VanillaCount; slot < Slots.Count; slot++)
                    file.Slots.Add(new SavedSlot { Slot = slot + 1, Name = Name(slot), Outfit = Outfit(slot) });

                string json = JsonConvert.SerializeObject(file, Formatting.Indented);
                if (json == _written)
                    return;

                System.IO.File.WriteAllText(FilePath, json);
                // Only set after the write succeeds, so a failed write is tried again on the next
                // save.
                _written = json;
            }
            catch (Exception e)
            {
                Plugin.Log.LogError($"Couldn't save outfit slots to {FilePath}: {e}");
            }
        }

        /// <summary>
        ///     Makes sure a slot only holds an outfit the game can actually build: every appearance
        ///     and outfit part has to be there, with its colours.
        /// </summary>
        public static bool IsComplete(CustomizationDataIDs3 outfit)
        {
            // A null outfit, or one missing either dictionary, is never complete.
            if (outfit?.AppearanceToShapeAndColors == null || outfit.OutfitToShapeAndColors == null) return false;

            foreach (AppearanceType type in Enum.GetValues(typeof(AppearanceType)))
                if (!outfit.AppearanceToShapeAndColors.TryGetValue(type, out ShapeAndColorsData data) || data.ColorIndexes == null)
                    return false;

            foreach (OutfitType type in Enum.GetValues(typeof(OutfitType)))
                if (!outfit.OutfitToShapeAndColors.TryGetValue(type, out ShapeAndColorsData data) || data.ColorIndexes == null)
                    return false;

            return true;
        }

        private static int Clamp(int value, int min, int max) => value < min ? min : (value > max ? max : value);

        // Slots in the file count from one. SelectedSlot is 1-9 and GameSlot 1-3; values out of
        // range are clamped when the file is read.
        private sealed class OutfitFile
        {
            public int Version = 1;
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
