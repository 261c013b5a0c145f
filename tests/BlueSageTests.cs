/*
 * Tests how the mod behaves alongside the BlueSage QoL plugin and its style file. When BlueSage's
 * EnableExtendedAvatarStyles is true, the mod logs a warning, draws a grey icon, refuses console
 * commands and never writes its store. Otherwise, the first run with no store copies BlueSage's
 * style slots 4-9 into it. A payload the mod can't read copies only its name, and the BlueSage
 * file is left exactly as typed. Each test builds a fresh GameFolder, writes config text, runs the
 * host and checks the printed output and the written store.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OutfitSlots.Tests;

/// <summary>Standing down while the other mod's style slots are on, and importing them.</summary>
public class BlueSageTests
{
    /// <summary>
    /// ConsoleTests and IconTests also write SlotsOn into this file to make the mod stand down.
    /// </summary>
    internal const string Settings = "com.bluesage.ontogether.qoltweaks.beta.cfg";
    /// <summary>
    /// FirstStart turns this off with Replace("true", "false"), so the only "true" in the text must
    /// be the setting's value.
    /// </summary>
    internal const string SlotsOn = "[Avatar Styles]\nEnableExtendedAvatarStyles = true\n";
    /// <summary>
    /// Holds BlueSage's named styles, one "[Style N]" section each with Name and Payload keys.
    /// </summary>
    private const string Styles = "com.bluesage.ontogether.qol-avatar-styles.cfg";
    /// <summary>Full body; Body, Face, Eyes, Hair; Top, Bottom, Shoes, Hat - each part:shape:colours.</summary>
    private const string Party = "BSAS1;1;0:7:1,2|1:6:3|2:5:|3:4:9;0:11:1|1:12:2|2:13:3|3:14:4";

    [Fact]
    public void SlotsOn_TheModStandsDown()
    {
        // blueSage: true copies the BlueSage stub assembly into plugins next to the mod.
        using var game = new GameFolder(blueSage: true);
        game.Write(Settings, SlotsOn);
        // Gives the import something to copy, so the absent store at the end shows the import
        // never ran rather than found nothing.
        game.Write(Styles, $"[Style 4]\nName = Party\nPayload = {Party}\n");

        // F2 opens the outfit window when the mod is on, "screen" prints what was drawn, and ">
        // outfit" goes to the console command.
        string output = game.Run("frame", "key F2", "screen", "> outfit");

        Assert.Contains("[Warning:Outfit Slots] BlueSage QoL's own style slots 4-9 are on, so Outfit Slots stays off: " +
            $"both change the same part of the game. Set EnableExtendedAvatarStyles = false in {Path.Combine(game.ConfigDir, Settings)}", output);
        Assert.DoesNotContain("loaded. Slots", output);
        Assert.Contains("\"Outfit Slots is off, because BlueSage QoL's own style slots 4-9 are on", output);
        // The icon is still drawn but tinted grey; IconTests shows the untinted line ending
        // straight after the size.
        Assert.Contains("gui texture 1874,1034 32x32 grey", output);
        // The console reply to "> outfit", the same text as ConsoleTests.Off.
        Assert.Contains("\n! Outfit Slots is off (BlueSage QoL's own style slots are on, or the game changed).\n", output);
        // Neither read nor imported into.
        Assert.False(File.Exists(game.Store));
    }

    [Fact]
    public void FirstStart_CopiesStyleSlots4To9()
    {
        using var game = new GameFolder(blueSage: true);
        // The plugin is present but its slots are off, so the mod runs and imports.
        game.Write(Settings, SlotsOn.Replace("true", "false"));
        // Style 5 has just one part in each group, too few to read, so only its name should come
        // through.
        string styles = $"[Style 4]\nName = Party\nPayload = {Party}\n\n[Style 5]\nName = Broken\nPayload = BSAS1;0;0:7:1;0:11:1\n";
        game.Write(Styles, styles);

        string output = game.Run("frame", "> outfit 4", "avatar");

        // The count of 2 includes Broken, whose name alone was copied.
        Assert.Contains("[Info   :Outfit Slots] Copied 2 outfits from BlueSage QoL's style slots 4-9.", output);
        Assert.Contains("[Warning:Outfit Slots] BlueSage's style slot 5 couldn't be read, so only its name was copied.", output);
        // Traced from Party: the "1" after BSAS1 prints as full body yes, "0:7:1,2" as Body 7
        // (1,2), and "2:5:" with no colours as Eyes 5 ().
        Assert.Contains("\nWearing 4 (Party).\navatar: full body yes; Body 7 (1,2); Face 6 (3); Eyes 5 (); Hair 4 (9); " +
            "Top 11 (1); Bottom 12 (2); Shoes 13 (3); Hat 14 (4)\n", output);
        var store = StoreFile.Read(game);
        Assert.Equal("Party", (string)StoreFile.Slot(store, 4)["Name"]);
        Assert.Equal(11, StoreFile.Top(store, 4));
        Assert.Equal("Broken", (string)StoreFile.Slot(store, 5)["Name"]);
        // A name-only slot is stored with a null Outfit.
        Assert.Equal(JTokenType.Null, StoreFile.Slot(store, 5)["Outfit"]!.Type);
        // The BlueSage file is read back byte for byte after the import.
        Assert.Equal(styles, game.Read("BepInEx/config/" + Styles));
    }

    [Fact]
    public void IncompletePayloads_CopyTheNameWithAWarning_ABlankOneSilently_AndTheFileStaysAsTyped()
    {
        // No BlueSage plugin in the folder, yet its style file is still imported.
        using var game = new GameFolder();
        // Style 9 has no Name key and the file a comment: a rewrite of it would show.
        string styles = "# typed by hand\n" +
            "[Style 4]\nName = NoHair\nPayload = BSAS1;0;0:7:1|1:6:3|2:5:1;0:11:1|1:12:2|2:13:3|3:14:4\n" +
            "[Style 5]\nName = BadNumber\nPayload = " + Party.Replace("1:6:3", "1:six:3") + "\n" +
            "[Style 6]\nName = Stray\nPayload = " + Party + "|\n" +
            "[Style 7]\nName = Other\nPayload = " + Party.Replace("BSAS1", "BSAS2") + "\n" +
            "[Style 8]\nName = Blank\nPayload = \n" +
            "[Style 9]\nPayload = " + Party + "\n";
        // The payloads fail in different ways: NoHair has three body parts, BadNumber a word for a
        // shape, Stray a trailing "|", and Other a different header. Blank is empty, and Style 9
        // reads fully but has no name.
        game.Write(Styles, styles);

        string output = game.Run("frame");

        // Slot 8's empty payload draws no warning, and slot 9 reads fully.
        Assert.Equal(new[] { "4", "5", "6", "7" },
            Regex.Matches(output, @"BlueSage's style slot (\d) couldn't be read, so only its name was copied\.").Select(m => m.Groups[1].Value));
        Assert.Contains("Copied 6 outfits", output);
        var slots = Enumerable.Range(4, 6).Select(slot => StoreFile.Slot(StoreFile.Read(game), slot)).ToList();
        // The missing Name key of style 9 is stored as "".
        Assert.Equal(new[] { "NoHair", "BadNumber", "Stray", "Other", "Blank", "" }, slots.Select(s => (string)s["Name"]));
        Assert.Equal(new[] { true, true, true, true, true, false }, slots.Select(s => s["Outfit"]!.Type == JTokenType.Null));
        Assert.Equal(styles, game.Read("BepInEx/config/" + Styles));
    }

    [Fact]
    public void Import_RunsOnlyWhileTheStoreIsMissing_AndWritesItEvenWhenNothingWasCopied()
    {
        using var game = new GameFolder();
        // A section with blank name and payload copies nothing, yet the store file is still
        // created.
        game.Write(Styles, "[Style 4]\nName = \nPayload = \n");
        Assert.DoesNotContain("Copied", game.Run("frame"));
        Assert.True(File.Exists(game.Store));

        // With the store now present, the second run skips the import, so slot 4 keeps the empty
        // name from the first run.
        game.Write(Styles, $"[Style 4]\nName = Party\nPayload = {Party}\n");
        Assert.DoesNotContain("Copied", game.Run("frame"));
        Assert.Equal("", (string)StoreFile.Slot(StoreFile.Read(game), 4)["Name"]);
    }
}
