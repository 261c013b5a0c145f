/*
 * Changes the worn outfit to a given slot and keeps several things in step: the save's selection,
 * the loaded CustomizationData, the outfit screen's own copy and the avatar in the world. Wear
 * returns a plain message that starts with Wearing only on success. PutOnAgain reloads the current
 * slot after its outfit has been replaced, and NextSlot picks the slot to use when cycling.
 */
namespace OutfitSlots
{
    // Putting an outfit on by its slot number: the selection, the avatar in
    // the world, and the save.
    internal static class Swap
    {
        // With the outfit screen open, the player picks in it. Otherwise the
        // screen's own select button is used when the screen is active, or
        // the outfit is put on directly.
        public static string Wear(int slot)
        {
            if (!Slots.Active)
            {
                return "Outfit Slots is off";
            }
            DataManager data = Game.Data;
            PlayerDataZip zip = data != null ? data.PlayerDataZip : null;
            if (zip == null || data.CustomizationData == null)
            {
                return "Your save hasn't loaded yet";
            }
            Slots.EnsureNames(zip);
            // This check comes before the screen check, so asking for the worn slot reports that
            // even while the screen is open.
            if (zip.SelectedStyleIndex == slot)
            {
                return "You're already wearing " + Slots.Label(zip, slot);
            }
            CustomizationUIController screen = Game.Customization;
            // While the screen is open, the slot cannot be changed from outside it.
            if (screen != null && Game.IsOpen(screen))
            {
                return "Pick it in the outfit screen's own list";
            }
            // When the screen is loaded but not open, its own select button handler is called and
            // the panel is then closed with true, so the game makes the switch itself.
            if (screen != null && screen.isActiveAndEnabled)
            {
                screen.ButtonSelectStyle(slot);
                screen.CloseAvatarPanel(true);
            }
            else
            {
                WearDirectly(data, zip, screen, slot);
            }
            // Success is judged by reading the selection back, because neither path returns a
            // result.
            return zip.SelectedStyleIndex == slot
                ? "Wearing " + Slots.Label(zip, slot) : "Couldn't change outfit";
        }

        private static void WearDirectly(DataManager data, PlayerDataZip zip,
                                         CustomizationUIController screen, int slot)
        {
            // The index is changed first, and the outfit is then read from
            // CurrentCustomizationDataIDs, copied into a new CustomizationData and written to the
            // save.
            zip.SelectedStyleIndex = slot;
            data.CustomizationData = new CustomizationData(zip.CurrentCustomizationDataIDs);
            if (screen != null)
            {
                // The screen gets its own new object and not a reference to the loaded one.
                screen._customizationData = new CustomizationData(data.CustomizationData);
            }
            data.SavePlayerZipData();

            // The avatar is updated only inside a world, and only when the text channel manager
            // and its customization controller exist.
            if (Game.InWorld)
            {
                TextChannelManager channel = NetworkSingleton<TextChannelManager>.I;
                if (channel != null && channel.MainCustomizationController != null)
                {
                    channel.MainCustomizationController.ApplyCustomization(data.CustomizationData);
                }
            }
        }

        // Putting the same outfit on again, for copying one outfit into
        // another: the avatar and the screen are re-read from the save.
        public static void PutOnAgain()
        {
            DataManager data = Game.Data;
            PlayerDataZip zip = data != null ? data.PlayerDataZip : null;
            if (zip == null)
            {
                return;
            }
            data.CustomizationData = new CustomizationData(zip.CurrentCustomizationDataIDs);
            CustomizationUIController screen = Game.Customization;
            if (screen != null)
            {
                screen._customizationData = new CustomizationData(data.CustomizationData);
            }
            if (Game.InWorld)
            {
                TextChannelManager channel = NetworkSingleton<TextChannelManager>.I;
                if (channel != null && channel.MainCustomizationController != null)
                {
                    channel.MainCustomizationController.ApplyCustomization(data.CustomizationData);
                }
            }
        }

        // The first slot after the one being worn that isn't empty, going
        // round; the one being worn if there is none.
        public static int NextSlot()
        {
            PlayerDataZip zip = Game.Data != null ? Game.Data.PlayerDataZip : null;
            // With no save loaded, the search starts counting from index 0.
            int current = zip != null ? zip.SelectedStyleIndex : 0;
            for (int step = 1; step <= Slots.Total; step++)
            {
                // The index wraps round: with 30 slots and index 29 worn, step 1 gives index 0.
                // Empty extra slots on the way are skipped.
                int slot = (current + step) % Slots.Total;
                if (!Slots.IsEmpty(slot))
                {
                    return slot;
                }
            }
            return current;
        }
    }
}
