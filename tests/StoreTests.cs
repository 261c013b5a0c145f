/*
 * Writes OutfitSlots.json by hand before a start, then checks what the mod reads from it, what it
 * logs and what it saves back. StoreFile builds those files with Json.NET in the mod's layout and
 * parses the saved file as a JObject. Each test outfit carries a distinct top shape, so Top can
 * tell outfits apart after a round trip. The three cases are a good file, a file with one
 * incomplete outfit, and text that is not valid JSON.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OutfitSlots.Tests;

/// <summary>OutfitSlots.json read back at start, and the files it can't use.</summary>
public class StoreTests
{
    [Fact]
    public void Start_ReadsNamesOutfitsAndSelectionBack()
    {
        using var game = new GameFolder();
        // Slot 7 is selected and worn, with top 42; slot 5, with top 55, is not worn, so the two
        // can be told apart after saving.
        game.Write("OutfitSlots.json", StoreFile.Text(7, 1, (5, "Coat", StoreFile.Outfit(55)), (7, "Dress", StoreFile.Outfit(42))));

        string output = game.Run("frame", "avatar", "save");

        // The worn slot and its name come from the file, and so does the outfit the avatar wears.
        Assert.Contains("Wearing outfit 7 (Dress).", output);
        // The avatar line shows top 42, the top of slot 7's outfit from the file.
        Assert.Contains("Top 42 (", StoreFile.Avatar(output));
        // Saved again, the slot not worn keeps its name and outfit, and a slot not in the file stays empty.
        var store = StoreFile.Read(game);
        Assert.Equal(7, (int)store["SelectedSlot"]);
        Assert.Equal("Coat", (string)StoreFile.Slot(store, 5)["Name"]);
        Assert.Equal(55, StoreFile.Top(store, 5));
        // Slot 6 was never in the file, yet the saved store has an entry for it whose outfit is
        // null.
        Assert.Equal(JTokenType.Null, StoreFile.Slot(store, 6)["Outfit"].Type);
    }

    [Fact]
    public void IncompleteOutfit_StartsEmptyWithWarning_KeepingItsName()
    {
        using var game = new GameFolder();
        var torn = StoreFile.Outfit(55);
        // Removing the Hat key leaves the outfit short one OutfitType part, which makes it
        // incomplete.
        torn.OutfitToShapeAndColors.Remove(OutfitType.Hat);
        game.Write("OutfitSlots.json", StoreFile.Text(1, 1, (5, "Coat", torn), (7, "Dress", StoreFile.Outfit(42))));

        string output = game.Run("frame", "save");

        Assert.Contains($"[Warning:Outfit Slots] Slot 5's outfit in {game.Store} is missing parts, so the slot starts empty.", output);
        // The warning is given per slot, so the complete outfit in slot 7 draws none.
        Assert.DoesNotContain("Slot 7's outfit", output);
        var store = StoreFile.Read(game);
        Assert.Equal("Coat", (string)StoreFile.Slot(store, 5)["Name"]);
        Assert.Equal(JTokenType.Null, StoreFile.Slot(store, 5)["Outfit"].Type);
        Assert.Equal(42, StoreFile.Top(store, 7));
    }

    [Fact]
    public void UnreadableFile_IsCopiedToBad_AndTheModStillStarts()
    {
        using var game = new GameFolder();
        // The text stops inside an object, so parsing it fails.
        const string broken = "{ \"SelectedSlot\": 7, \"Slots\": [ { \"Slot\": 5, ";
        game.Write("OutfitSlots.json", broken);

        string output = game.Run("frame");

        Assert.Contains($"[Error  :Outfit Slots] Couldn't read {game.Store}, so it was copied to {game.Store}.bad: ", output);
        // The .bad copy holds exactly the text that was written, so the broken file is kept as it
        // was.
        Assert.Equal(broken, File.ReadAllText(game.Store + ".bad"));
        // Reading fails, but the start still goes on with slots 4-30 and slot 1 worn.
        Assert.Contains("Outfit Slots 0.2.0 loaded. Slots 4-30", output);
        Assert.Contains("Wearing outfit slot 1.", output);
    }
}

/// <summary>OutfitSlots.json as the mod writes it (one-based slots), and reading it back.</summary>
internal static class StoreFile
{
    /// <summary>A complete outfit whose top has the given shape.</summary>
    public static CustomizationDataIDs3 Outfit(int top)
    {
        // Every AppearanceType and every OutfitType gets an entry, which makes the outfit
        // complete. The top gets the given shape, every other part gets shape 1, and each part has
        // one color, 0.
        var outfit = new CustomizationDataIDs3();
        foreach (AppearanceType part in Enum.GetValues(typeof(AppearanceType)))
            outfit.AppearanceToShapeAndColors[part] = new ShapeAndColorsData(1, new List<int> { 0 });
        foreach (OutfitType part in Enum.GetValues(typeof(OutfitType)))
            outfit.OutfitToShapeAndColors[part] = new ShapeAndColorsData(part == OutfitType.Top ? top : 1, new List<int> { 0 });
        return outfit;
    }

    /// <summary>
    /// The anonymous object's property names, including Slot, Name and Outfit from the tuple's
    /// element names, become the JSON keys. The result is indented JSON with Version 1.
    /// </summary>
    public static string Text(int selected, int gameSlot, params (int Slot, string Name, CustomizationDataIDs3 Outfit)[] slots) =>
        JsonConvert.SerializeObject(new
        {
            Version = 1, SelectedSlot = selected, GameSlot = gameSlot,
            Slots = slots.Select(s => new { s.Slot, s.Name, s.Outfit }),
        }, Formatting.Indented);

    public static JObject Read(GameFolder game) => JObject.Parse(File.ReadAllText(game.Store));

    /// <summary>
    /// Single throws when the slot is absent or appears twice, which fails the calling test.
    /// </summary>
    public static JToken Slot(JObject store, int slot) => store["Slots"]!.Single(s => (int)s["Slot"] == slot);

    /// <summary>
    /// Follows Outfit, then OutfitToShapeAndColors, then Top, then ShapeIndex. It expects the
    /// slot's outfit to be present.
    /// </summary>
    public static int Top(JObject store, int slot) => (int)Slot(store, slot)["Outfit"]!["OutfitToShapeAndColors"]!["Top"]!["ShapeIndex"];

    /// <summary>The line the host's <c>avatar</c> printed.</summary>
    public static string Avatar(string output) => output.Split('\n').Single(l => l.StartsWith("avatar: "));
}
