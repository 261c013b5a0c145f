/*
 * Registers an outfit command with the shared shell and answers it. With no words, or with list,
 * it prints every slot with its name and a wearing or empty mark. next wears the following
 * non-empty slot, copy duplicates one outfit into another slot, and any other words are read as a
 * slot number or name to wear. Every path first checks that the extra slots are active and the
 * save is loaded, then pads the save's name list so the extra slots' names can be read. A reply
 * that starts with ! is a failure, and Said gives Swap's plain messages that form.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PeldaDex.Shared;

namespace OutfitSlots
{
    internal static class ShellCommands
    {
        public static void Register()
        {
            ShellLink.Add("outfit", "Outfit Slots", "outfit [slot | next | copy <from> <to>]",
                "outfit lists your outfit slots. outfit 4 (or a slot's name) puts that outfit on,"
                + " and outfit next the next one you've used."
                + " outfit copy 2 5 copies the outfit in slot 2 into slot 5, so you can make a variation of it.",
                Run, Complete);
        }

        /// <summary>
        /// The shell calls this with the words typed after outfit, and shows the returned text as
        /// the reply.
        /// </summary>
        private static string Run(string[] args)
        {
            if (!Slots.Active)
            {
                return "! Outfit Slots is off (BlueSage QoL's own style slots are on, or the game changed).";
            }

            DataManager data = Game.Data;
            PlayerDataZip zip = data != null ? data.PlayerDataZip : null;
            if (zip == null || data.CustomizationData == null)
            {
                return "! Your save hasn't loaded yet.";
            }
            // Pads StyleNames out to Slots.Total entries, so that List, TrySlot and Label can see
            // the extra slots' names as well.
            Slots.EnsureNames(zip);

            if (args.Length == 0 || Is(args[0], "list"))
            {
                return List(zip);
            }
            if (Is(args[0], "next"))
            {
                return Said(Swap.Wear(Swap.NextSlot()));
            }
            if (Is(args[0], "copy"))
            {
                return Copy(data, zip, args);
            }

            // The remaining words are joined back together, so a name with a space in it is
            // matched as a single name.
            string typed = string.Join(" ", args);
            int slot;
            string why;
            if (!TrySlot(zip, typed, out slot, out why))
            {
                return "! " + why;
            }
            // IsEmpty is true only for an extra slot that has no stored outfit, so the game's own
            // three slots always go through to Swap.Wear.
            if (Slots.IsEmpty(slot))
            {
                return string.Format(
                    "! Slot {0} is empty. Pick it in the outfit screen once to start it.", slot + 1);
            }
            return Said(Swap.Wear(slot));
        }

        private static string List(PlayerDataZip zip)
        {
            var text = new System.Text.StringBuilder("Your outfits:");
            for (int slot = 0; slot < Slots.Total; slot++)
            {
                string name = Slots.Name(zip, slot).Trim();
                // The worn slot gets the wearing mark even when it is also empty, because the
                // wearing check comes first.
                string mark = slot == zip.SelectedStyleIndex ? "  (wearing)"
                            : Slots.IsEmpty(slot) ? "  (empty)" : "";
                text.Append('\n').Append(string.Format(
                    "  {0}  {1}{2}", slot + 1, name.Length > 0 ? name : "-", mark));
            }
            text.Append("\n~ outfit 4 puts slot 4 on, outfit copy 2 5 copies slot 2 into slot 5.");
            return text.ToString();
        }

        // Copy an outfit into another slot.
        private static string Copy(DataManager data, PlayerDataZip zip, string[] args)
        {
            // Exactly three words are needed, so in a copy each side must be a number or a
            // one-word name.
            if (args.Length != 3)
            {
                return "! Usage: outfit copy <from> <to>, like outfit copy 2 5.";
            }
            int from;
            int to;
            string why;
            // Because of the short-circuit, the second lookup is skipped when the first one fails,
            // so why then holds the first slot's reason.
            if (!TrySlot(zip, args[1], out from, out why) || !TrySlot(zip, args[2], out to, out why))
            {
                return "! " + why;
            }
            if (from == to)
            {
                return "! That's the same slot.";
            }
            if (Game.ScreenOpen)
            {
                return "! Close the outfit screen first.";
            }

            // The worn slot is taken from the live CustomizationData, so the copy matches what is
            // on the avatar. Every other slot is read from the save's three fields or from the
            // store.
            CustomizationDataIDs3 source = from == zip.SelectedStyleIndex
                ? new CustomizationDataIDs3(data.CustomizationData) : OutfitIn(zip, from);
            // OutfitIn returns null for an extra slot that the store holds no outfit for.
            if (source == null)
            {
                return string.Format("! Slot {0} is empty.", from + 1);
            }
            // The source is passed through a CustomizationData and back into a new
            // CustomizationDataIDs3, so the target slot gets its own object and not the source's
            // reference.
            var copy = new CustomizationDataIDs3(new CustomizationData(source));

            // An extra slot goes into the store through SetOutfitFor, which also saves the store.
            // One of the game's three slots goes into the save's own field, and then the save is
            // written.
            if (Slots.IsModSlot(to))
            {
                Slots.SetOutfitFor(zip, to, copy);
            }
            else
            {
                SetGameOutfit(zip, to, copy);
                data.SavePlayerZipData();
            }
            // When the target is the worn slot, the outfit is reloaded so the avatar and the
            // screen show the copy at once.
            if (to == zip.SelectedStyleIndex)
            {
                Swap.PutOnAgain();
            }
            return "Copied " + Slots.Label(zip, from) + " into " + Slots.Label(zip, to) + "."
                 + (to == zip.SelectedStyleIndex ? " You're wearing it now." : "");
        }

        /// <summary>
        /// Indexes 0 to 2 are the save's own three fields, and any higher index is looked up in the
        /// store.
        /// </summary>
        private static CustomizationDataIDs3 OutfitIn(PlayerDataZip zip, int slot)
        {
            switch (slot)
            {
                case 0: return zip.CustomizationDataIDsDict;
                case 1: return zip.CustomizationDataIDs1Dict;
                case 2: return zip.CustomizationDataIDs2Dict;
                default: return Slots.Store.Outfit(slot);
            }
        }

        /// <summary>
        /// Only indexes 0 to 2 are written, and any other index is ignored. Copy calls this only
        /// after IsModSlot has said the slot is one of the game's.
        /// </summary>
        private static void SetGameOutfit(PlayerDataZip zip, int slot, CustomizationDataIDs3 outfit)
        {
            switch (slot)
            {
                case 0: zip.CustomizationDataIDsDict = outfit; break;
                case 1: zip.CustomizationDataIDs1Dict = outfit; break;
                case 2: zip.CustomizationDataIDs2Dict = outfit; break;
            }
        }

        // A slot from what was typed: its number, its name, or the start of
        // its name.
        private static bool TrySlot(PlayerDataZip zip, string typed, out int slot, out string why)
        {
            why = null;
            int asked;
            // A typed number counts from 1, so typing 4 gives index 3. Anything below 1 or above
            // Total fails and the message gives the allowed range.
            if (int.TryParse(typed, out asked))
            {
                slot = asked - 1;
                if (slot >= 0 && slot < Slots.Total)
                {
                    return true;
                }
                why = string.Format("Pick a slot from 1 to {0}.", Slots.Total);
                return false;
            }

            // Only slots whose trimmed name is not blank can match, so an unnamed slot can be
            // reached only by its number.
            List<(int slot, string name)> named =
                Enumerable.Range(0, Slots.Total)
                          .Select(i => (slot: i, name: Slots.Name(zip, i).Trim()))
                          .Where(n => n.name.Length > 0)
                          .ToList();
            // Exact matches, ignoring case, are tried before prefix matches. With slots named Work
            // and Workout, typing work picks Work and is not treated as ambiguous.
            Func<string, bool>[] rules =
            {
                n => string.Equals(n, typed, StringComparison.OrdinalIgnoreCase),
                n => n.StartsWith(typed, StringComparison.OrdinalIgnoreCase),
            };
            foreach (Func<string, bool> rule in rules)
            {
                List<(int slot, string name)> hits = named.Where(n => rule(n.name)).ToList();
                // The first rule that finds any match decides the result: one match wins and more
                // than one is an error. Only when a rule finds nothing does the loop move on to
                // the prefix rule.
                if (hits.Count == 1)
                {
                    slot = hits[0].slot;
                    return true;
                }
                if (hits.Count > 1)
                {
                    slot = -1;
                    why = string.Format("{0} outfits are called {1}. Use the slot's number.",
                                        hits.Count, typed);
                    return false;
                }
            }
            slot = -1;
            why = "No outfit is called " + typed + ". outfit lists them.";
            return false;
        }

        /// <summary>
        /// Swap.Wear's success text always begins with Wearing, so any other text is treated as a
        /// failure and gets the ! prefix. Both kinds of reply end with a full stop.
        /// </summary>
        private static string Said(string message)
        {
            // A failure is said like one.
            return message.StartsWith("Wearing", StringComparison.Ordinal)
                ? message + "." : "! " + message + ".";
        }

        private static bool Is(string word, string expected)
        {
            return string.Equals(word, expected, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// index is the position of the word being completed. The first word is offered the three
        /// subcommands and every slot number, and the second and third words of a copy are offered
        /// slot numbers. A null return offers nothing.
        /// </summary>
        private static string[] Complete(string[] args, int index)
        {
            if (index == 0)
            {
                return new[] { "next", "copy", "list" }
                       .Concat(Enumerable.Range(1, Slots.Total).Select(n => n.ToString())).ToArray();
            }
            if (index <= 2 && args.Length > 0 && Is(args[0], "copy"))
            {
                return Enumerable.Range(1, Slots.Total).Select(n => n.ToString()).ToArray();
            }
            return null;
        }
    }
}
