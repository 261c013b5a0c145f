/*
 * Runs the mod once in a fresh or prepared game folder and checks what the start writes and logs.
 * It checks the settings file's defaults, the store file's empty entries for slots 4-30, and the
 * loaded message. When Count is set lower than the stored slots, it also checks how many outfits
 * are reported above Count and which slot is worn.
 */
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OutfitSlots.Tests;

/// <summary>The start - settings file, store file, the loaded message, and what it reports.</summary>
public class StartTests
{
    /// <summary>
    /// A fresh folder has no settings or store file, so both come from the start alone.
    /// </summary>
    [Fact]
    public void FirstStart_WritesSettingsAndStore_AndSaysLoaded()
    {
        using var game = new GameFolder();

        string output = game.Run("frame");

        // The message names the store path, so it is built from game.Store and not from a fixed
        // path.
        Assert.Contains("[Info   :Outfit Slots] Outfit Slots 0.2.0 loaded. Slots 4-30 are in the outfit screen's style list, " +
            $"and F2 opens the quick-swap window. Saved in {game.Store}.", output);
        Assert.Contains("[Info   :Outfit Slots] Wearing outfit slot 1.", output);
        // Lines are trimmed so the check passes whatever indentation or spacing the settings
        // writer puts around each key.
        var settings = File.ReadAllLines(game.ModConfig).Select(l => l.Trim()).ToList();
        foreach (var line in new[] { "Count = 30", "ToggleKey = F2", "CloseAfterSwap = false", "ShowIcon = true", "DebugLog = false" })
            Assert.Contains(line, settings);
        var slots = StoreFile.Read(game)["Slots"]!.ToList();
        // Range(4, 27) yields 4 through 30. The store holds exactly one entry per slot from 4 to
        // the default Count of 30, and none for slots 1-3.
        Assert.Equal(Enumerable.Range(4, 27), slots.Select(s => (int)s["Slot"]));
        // A new slot is written with an empty name and a JSON null outfit, not left out of the
        // list.
        Assert.All(slots, s => Assert.True((string)s["Name"] == "" && s["Outfit"]!.Type == JTokenType.Null));
    }

    [Fact]
    public void CountBelowStoredSlots_KeepsThem_AndReportsThemAndTheWornSlot()
    {
        using var game = new GameFolder();
        // Count 2 is raised to the least there is, 4, so slots 6, 15 and 20 lie above it.
        game.Write("cylatec.ontogether.outfitslots.cfg", "[Slots]\nCount = 2\n");
        game.Write("OutfitSlots.json", StoreFile.Text(15, 1,
            (6, "", StoreFile.Outfit(6)), (15, "Party", StoreFile.Outfit(15)), (20, "", StoreFile.Outfit(20))));

        // The save command makes the mod write the store again, so the checks below read the file
        // as saved under Count 4.
        string output = game.Run("frame", "save");

        Assert.Contains("Outfit Slots 0.2.0 loaded. Slots 4-4 are in", output);
        // Three outfits are counted, for slots 6, 15 and 20, all above 4.
        Assert.Contains("3 more outfits are kept in slots above 4. Raise Count in the settings file to get to them.", output);
        Assert.Contains("You had slot 15 on, which is above Count (4), so you start in the last of slots 1-3 you wore.", output);
        Assert.Contains("Wearing outfit slot 1.", output);
        // Saved with the lower count, the file still holds every outfit above it.
        var store = StoreFile.Read(game);
        // Outfit(n) gives the top shape n, so each slot's Top reading back as its own number shows
        // that the outfit survived unchanged.
        Assert.Equal(new[] { 6, 15, 20 }, new[] { 6, 15, 20 }.Select(slot => StoreFile.Top(store, slot)));
        Assert.Equal("Party", (string)StoreFile.Slot(store, 15)["Name"]);
    }
}
