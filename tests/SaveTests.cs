using System;
using System.IO;
using System.Linq;
using BepInEx.Logging;
using Newtonsoft.Json.Linq;
using Xunit;

namespace OutfitSlots.Tests;

/// <summary>An extra slot worn survives the game's saves and a restart, the save keeping three slots.</summary>
public class SaveTests
{
    /// <summary>Row 7 of the quick-swap window that F2 opens.</summary>
    private static readonly string[] WearSeven = { "frame", "key F2", "click 1700 810" };

    [Fact]
    public void WornExtraSlot_SurvivesSaveAndRestart()
    {
        using var game = new GameFolder();

        game.Run(WearSeven.Concat(new[] { "outfits open", "outfits part Top 42", "outfits name Dress", "outfits close", "quit" }).ToArray());

        var store = StoreFile.Read(game);
        Assert.Equal(7, (int)store["SelectedSlot"]);
        Assert.Equal("Dress", (string)StoreFile.Slot(store, 7)["Name"]);
        Assert.Equal(42, StoreFile.Top(store, 7));
        AssertThreeSlots(game, "Save/PlayerData.json");

        string again = game.Run("frame", "avatar");

        Assert.Contains("[Info   :Outfit Slots] Wearing outfit 7 (Dress).", again);
        Assert.Contains("Top 42 (", StoreFile.Avatar(again));
    }

    [Fact]
    public void OldSaveAndBackup_WriteThreeSlots_AndGiveTheWideListBack()
    {
        using var game = new GameFolder();

        // A name typed after both saves reaches OutfitSlots.json only while the list covers slot 7 again.
        game.Run(WearSeven.Concat(new[] { "oldsave", "backup", "outfits open", "outfits name Coat", "outfits close" }).ToArray());

        AssertThreeSlots(game, "Save/PlayerData.old.json");
        AssertThreeSlots(game, "Save/Backup/PlayerData.json");
        AssertThreeSlots(game, "Save/PlayerData.json");
        var store = StoreFile.Read(game);
        Assert.Equal("Coat", (string)StoreFile.Slot(store, 7)["Name"]);
        Assert.Equal(7, (int)store["SelectedSlot"]);
    }

    /// <summary>Three names, and the game's own slot worn before slot 7 (slot 1).</summary>
    private static void AssertThreeSlots(GameFolder game, string save)
    {
        var zip = JObject.Parse(game.Read(save));
        Assert.Equal(3, zip["StyleNames"]!.Count());
        Assert.Equal(0, (int)zip["SelectedStyleIndex"]);
    }
}

/// <summary>Slots.Inflate on a save as it loads, called directly.</summary>
[Collection("InProcess")]
public class SaveTestsInProcess
{
    [Fact]
    public void ExtraSlotComesBackOnlyOnItsGameSlot_AndAnUnloadableIndexGoesToSlot1()
    {
        var log = Plugin.Log;
        int total = Slots.Total;
        var console = Console.Out;
        var printed = new StringWriter();
        Plugin.Log = new ManualLogSource("Outfit Slots");
        Slots.SetTotal(30);
        Slots.Active = true;
        Slots.Store.SelectedSlot = 6;
        Slots.Store.GameSlot = 1;
        Slots.Store.SetOutfit(6, StoreFile.Outfit(7));
        try
        {
            Console.SetOut(printed);
            Assert.Equal(6, Inflated(1));   // loaded on the game slot the store left it on
            Assert.Equal(0, Inflated(0));   // the game's save moved on to another slot
            Assert.Equal(0, Inflated(5));   // an index the game can't load
            Assert.Equal(0, Inflated(-1));
            Slots.Store.SetOutfit(6, null);
            Assert.Equal(1, Inflated(1));   // slot 7 holds no outfit
        }
        finally
        {
            Console.SetOut(console);
            Slots.Store.SetOutfit(6, null);
            Slots.Store.SelectedSlot = Slots.Store.GameSlot = 0;
            Slots.Active = false;
            Slots.SetTotal(total);
            Plugin.Log = log;
        }
        Assert.Contains("The game's save said outfit slot 6, which it can't load, so it's on slot 1 instead.", printed.ToString());
        Assert.Contains("The game's save said outfit slot 0, which it can't load", printed.ToString());
    }

    private static int Inflated(int index)
    {
        var zip = new PlayerDataZip { SelectedStyleIndex = index };
        Slots.Inflate(zip);
        Assert.Equal(Slots.Total, zip.StyleNames.Count);
        return zip.SelectedStyleIndex;
    }
}
