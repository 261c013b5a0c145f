/*
 * Fits the extra outfit slots into a save that holds only three. While the mod works on a save,
 * its StyleNames list and SelectedStyleIndex are widened to cover every slot. Deflate narrows them
 * back to the game's three, and Restore must then be given what Deflate returned. The outfits and
 * names for index 3 and up live in the shared OutfitStore, along with the selected slot and the
 * game's own slot, so Inflate can put an extra slot back on when a save loads. A table kept for
 * each save object remembers which of the game's own slots was last on, so the game is always
 * given a slot it can load.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace OutfitSlots
{
    // Which outfits are in which extra slot, and which slot is the one on.
    internal static class Slots
    {
        // Set from the config at startup (SetTotal, further down).
        public static int Total { get; private set; } = Most;

        // The 3 slots the game has, and the most there is room for.
        public const int GameSlots = 3;
        public const int Most = 30;

        // Whether there are extra slots at all. Off when BlueSage QoL's own
        // style slots are on, or when the game changed.
        public static bool Active { get; set; }

        public static readonly OutfitStore Store = new OutfitStore();

        // The slot the game last had on, remembered against each save.
        private static readonly ConditionalWeakTable<PlayerDataZip, StrongBox<int>> GameSlotOf =
            new ConditionalWeakTable<PlayerDataZip, StrongBox<int>>();

        // The config asks for 4 to 30. The floor is 4, not 3: a save always has
        // 3 slots, and one extra that does nothing is not what someone asking
        // for an extra slot wanted.
        public static void SetTotal(int count)
        {
            // Clamps the count into 4 to 30: a 2 or a 3 gives 4, a 45 gives 30, and a 12 stays 12.
            Total = count <= GameSlots ? GameSlots + 1
                  : count > Most ? Most : count;
        }

        public static string Range
        {
            get { return string.Format("{0}-{1}", GameSlots + 1, Total); }
        }

        /// <summary>
        /// IsModSlot covers the extra slots in use now, below Total. IsStoredSlot goes up to Most,
        /// so slots above a lowered Total still count as stored.
        /// </summary>
        public static bool IsModSlot(int slot) { return slot >= GameSlots && slot < Total; }
        public static bool IsStoredSlot(int slot) { return slot >= GameSlots && slot < Most; }

        // The game's own save has 3 slots. An index in it that the game can't
        // load is put back on slot 1.
        public static void Inflate(PlayerDataZip zip)
        {
            // When the mod is inactive, the save is left at the game's three slots.
            if (!Active || zip == null)
            {
                return;
            }
            int asked = zip.SelectedStyleIndex;
            if (asked < 0 || asked >= GameSlots)
            {
                Plugin.Log.LogWarning(string.Format(
                    "The game's save said outfit slot {0}, which it can't load, so it's on slot 1 instead.",
                    asked + 1));
                asked = 0;
                zip.SelectedStyleIndex = 0;
            }
            // Remove comes before Add because ConditionalWeakTable.Add throws when the key is
            // already present. Together they replace whatever was remembered for this same save
            // object.
            GameSlotOf.Remove(zip);
            GameSlotOf.Add(zip, new StrongBox<int>(asked));
            // Names for indexes 0 to 2 come from the save and the rest from the store, giving
            // Total entries in all.
            zip.StyleNames = AllNames(zip.StyleNames);

            int mine = Store.SelectedSlot;
            // The extra slot is put back on only if the store's recorded game slot matches the
            // slot this save loaded with, and the extra slot holds an outfit. For example, if the
            // store has SelectedSlot 7 and GameSlot 1 and the save loads with 1, index 7 is
            // selected. If the save loads with 0, it stays on 0.
            if (IsModSlot(mine) && Store.GameSlot == asked && Store.Outfit(mine) != null)
            {
                zip.SelectedStyleIndex = mine;
            }
        }

        public static void EnsureNames(PlayerDataZip zip)
        {
            // The list is rebuilt only when it is missing or shorter than Total, and a longer list
            // is kept as it is.
            if (zip != null && (zip.StyleNames == null || zip.StyleNames.Count < Total))
            {
                zip.StyleNames = AllNames(zip.StyleNames);
            }
        }

        private static List<string> AllNames(List<string> game)
        {
            var all = new List<string>(Total);
            for (int slot = 0; slot < GameSlots; slot++)
            {
                // A game name that is missing or null becomes an empty string, so the list always
                // has exactly Total entries.
                all.Add(game != null && slot < game.Count && game[slot] != null ? game[slot] : "");
            }
            for (int slot = GameSlots; slot < Total; slot++)
            {
                all.Add(Store.Name(slot));
            }
            return all;
        }

        public static CustomizationDataIDs3 OutfitFor(PlayerDataZip zip, int slot)
        {
            // An extra slot with no outfit yet is started from what is being worn now. If nothing
            // is loaded, it starts from a default-constructed outfit instead. Either way the
            // outfit is stored and saved at once, so this method never returns null.
            CustomizationDataIDs3 outfit = Store.Outfit(slot);
            if (outfit == null)
            {
                DataManager data = Game.Data;
                outfit = data != null && data.CustomizationData != null
                    ? new CustomizationDataIDs3(data.CustomizationData)
                    : new CustomizationDataIDs3();
                Store.SetOutfit(slot, outfit);
                SaveStore(zip);
            }
            return outfit;
        }

        public static void SetOutfitFor(PlayerDataZip zip, int slot, CustomizationDataIDs3 outfit)
        {
            // A null outfit is ignored, so a slot can never be cleared through this method.
            if (outfit == null)
            {
                return;
            }
            Store.SetOutfit(slot, outfit);
            SaveStore(zip);
        }

        // The game is given its own 3 slots: the slot number and the names
        // are cut back to those 3, and Restore puts them back afterwards.
        public static Saved Deflate(PlayerDataZip zip)
        {
            if (zip == null)
            {
                return null;
            }
            // GameSlot is read before anything changes, so the remembered game slot is brought up
            // to date while SelectedStyleIndex still holds the real value.
            int game = GameSlot(zip);
            // extraOn means an extra slot is on, and wide means the name list has more than three
            // entries.
            bool extraOn = zip.SelectedStyleIndex >= GameSlots;
            bool wide = zip.StyleNames != null && zip.StyleNames.Count > GameSlots;
            // When there is nothing to narrow, the method returns null, and Restore then does
            // nothing.
            if (!extraOn && !wide)
            {
                return null;
            }
            // The original list object is kept, not a copy, so Restore puts back the very list the
            // mod had.
            var saved = new Saved { Zip = zip, Selected = zip.SelectedStyleIndex,
                                    Names = zip.StyleNames };
            if (extraOn)
            {
                zip.SelectedStyleIndex = game;
            }
            if (wide)
            {
                // GetRange builds a new list of three entries, which leaves the saved wide list
                // untouched.
                zip.StyleNames = zip.StyleNames.GetRange(0, GameSlots);
            }
            return saved;
        }

        public static void Restore(Saved saved)
        {
            if (saved == null)
            {
                return;
            }
            // Both values are put back as they were before Deflate. Anything the game wrote to the
            // index or the list in between is overwritten.
            saved.Zip.SelectedStyleIndex = saved.Selected;
            saved.Zip.StyleNames = saved.Names;
        }

        // The slot the game has as "on" right now. When the slot on isn't one
        // of its own, it's the last of its own that was on, remembered against
        // this save, or the first of its own if none was.
        private static int GameSlot(PlayerDataZip zip)
        {
            int selected = zip.SelectedStyleIndex;
            StrongBox<int> remembered;
            if (!GameSlotOf.TryGetValue(zip, out remembered))
            {
                // The first time a save is seen, the remembered slot starts at its current index
                // if that is one of the game's slots, and at 0 otherwise.
                remembered = new StrongBox<int>(selected >= 0 && selected < GameSlots ? selected : 0);
                GameSlotOf.Add(zip, remembered);
            }
            // Whenever one of the game's own slots is on, it becomes the remembered slot.
            if (selected >= 0 && selected < GameSlots)
            {
                remembered.Value = selected;
            }
            return remembered.Value;
        }

        // Which slot is on, the game's slot and the extra slots' names go into
        // the store, which is saved if anything changed.
        public static void SaveStore(PlayerDataZip zip)
        {
            DataManager data = Game.Data;
            // Nothing is saved while the mod is inactive, or when the save object given is not the
            // one currently loaded.
            if (!Active || zip == null
                || data == null || data.PlayerDataZip != zip)
            {
                return;
            }

            // An index outside 0 to Total-1 is stored as 0.
            Store.SelectedSlot = zip.SelectedStyleIndex >= 0 && zip.SelectedStyleIndex < Total
                ? zip.SelectedStyleIndex : 0;
            Store.GameSlot = GameSlot(zip);
            // Names are copied only when the list covers every slot. A three-entry list left by
            // Deflate is skipped rather than read past its end.
            if (zip.StyleNames != null && zip.StyleNames.Count >= Total)
            {
                for (int slot = GameSlots; slot < Total; slot++)
                {
                    Store.SetName(slot, zip.StyleNames[slot]);
                }
            }
            Store.SaveIfChanged();
        }

        public static string Name(PlayerDataZip zip, int slot)
        {
            // The save's list is preferred, even for extra slots. When the list is too short, an
            // extra slot falls back to the store's name and any other slot gets a blank.
            if (zip != null && zip.StyleNames != null && slot < zip.StyleNames.Count)
            {
                return zip.StyleNames[slot] ?? "";
            }
            return IsModSlot(slot) ? Store.Name(slot) : "";
        }

        // How a slot is named to the player: "2 (Dress)", or "slot 2" when the
        // slot has no name
        public static string Label(PlayerDataZip zip, int slot)
        {
            string name = Name(zip, slot).Trim();
            return name.Length > 0
                ? string.Format("{0} ({1})", slot + 1, name)
                : string.Format("slot {0}", slot + 1);
        }

        public static bool IsEmpty(int slot)
        {
            // The game's three slots, and any index at or above Total, never count as empty here.
            return IsModSlot(slot) && Store.Outfit(slot) == null;
        }

        // What Deflate took away, for Restore to put back.
        internal sealed class Saved
        {
            public PlayerDataZip Zip;
            public int Selected;
            public List<string> Names;
        }
    }
}
