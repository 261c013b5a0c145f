/*
 * Tests the "outfit" console command through the host: listing, wearing by number, name or prefix,
 * cycling, copying, tab completion and each refusal. Replies drops log lines, so the assertions
 * compare only what the command printed. ConsoleBeforeLoadTests instead calls the registered
 * command delegate in process, with Slots.Active set, to check the reply given before any save is
 * loaded.
 */
using System;
using System.Linq;
using PeldaDex.Shared;
using Xunit;

namespace OutfitSlots.Tests;

/// <summary>The outfit command in the shared console.</summary>
public class ConsoleTests
{
    /// <summary>
    /// Must match the reply checked in BlueSageTests.
    /// </summary>
    private const string Off = "! Outfit Slots is off (BlueSage QoL's own style slots are on, or the game changed).";

    [Fact]
    public void OutfitCommand_ListsWearsCopiesAndCompletes()
    {
        using var game = new GameFolder();
        game.Write("OutfitSlots.json", StoreFile.Text(1, 1, (30, "Dress", StoreFile.Outfit(42))));

        // With the default 30 slots, 31 is out of range and 6 is empty. "dress" and "DR" test
        // case-insensitive name and prefix matching, and "co\t" asks for completions.
        string output = game.Run("frame", "> outfit", "> outfit 2", "> outfit copy 2 5", "> outfit 5", "avatar", "> outfit next",
            "> outfit 31", "> outfit 6", "> outfit 1", "> outfit dress", "> outfit 1", "> outfit DR", "> outfit co\t");

        var list = Replies(output).SkipWhile(l => l != "Your outfits:").Skip(1).Take(30).ToList();
        // For "  1  -", IndexOf(' ', 2) finds the space at 3, so Substring(0, 5) keeps "  1  ",
        // the number and its two spaces.
        Assert.Equal(Enumerable.Range(1, 30).Select(n => $"  {n}  "), list.Select(l => l.Substring(0, l.IndexOf(' ', 2) + 2)));
        // The game's own slots 1-3 have no name and show "-"; only extra slots without an outfit
        // say (empty).
        Assert.Equal("  1  -  (wearing)", list[0]);
        Assert.Equal("  2  -", list[1]);
        // Slots 4-29 are empty, including 5, since the copy into it comes after the list.
        Assert.All(list.Skip(3).Take(26), l => Assert.EndsWith("  -  (empty)", l));
        Assert.Equal("  30  Dress", list[29]);
        Assert.Equal(new[]
        {
            "Wearing slot 2.", "Copied slot 2 into slot 5.", "Wearing slot 5.",
            "avatar: full body no; Body 1 (1,0); Face 2 (1,1); Eyes 3 (1,2); Hair 4 (1,3); Top 3 (2); Bottom 4 (3); Shoes 5 (4); Hat 6 (5)",
            "Wearing 30 (Dress).", "! Pick a slot from 1 to 30.", "! Slot 6 is empty. Pick it in the outfit screen once to start it.",
            "Wearing slot 1.", "Wearing 30 (Dress).", "Wearing slot 1.", "Wearing 30 (Dress).", "completions: copy",
        }, Replies(output).Skip(32));
    }

    [Fact]
    public void SlotWords_ExactNameBeatsPrefix_TwoMatchesOutOfRangeAndEmptyRefused()
    {
        using var game = new GameFolder();
        // Count = 12 cuts the slots to 12, so 13 is out of range.
        game.Write("cylatec.ontogether.outfitslots.cfg", "[Slots]\nCount = 12\n");
        game.Write("OutfitSlots.json", StoreFile.Text(1, 1, (4, "Work", StoreFile.Outfit(44)), (5, "Workout", StoreFile.Outfit(55)), (7, "Gym", null)));

        // "work" is an exact name, and wins although Workout also starts with it. "wor" matches
        // both names, and "gym" names a slot with no outfit.
        string output = game.Run("frame", "> outfit work", "> outfit wor", "> outfit 13", "> outfit 0", "> outfit gym");

        Assert.Equal(new[]
        {
            "Wearing 4 (Work).", "! 2 outfits are called wor. Use the slot's number.",
            "! Pick a slot from 1 to 12.", "! Pick a slot from 1 to 12.",
            "! Slot 7 is empty. Pick it in the outfit screen once to start it.",
        }, Replies(output));
    }

    [Fact]
    public void Copy_RefusesBadRequests_CopiesTheWornOutfit_AndACopyIntoTheWornSlotIsPutOn()
    {
        using var game = new GameFolder();

        // The first three copies are refused for their arguments. The one made while "outfits
        // open" has the screen open is refused too. The Top 77 edit goes to slot 1, which is worn,
        // so the later copy from 1 carries it.
        string output = game.Run("frame", "> outfit copy 2 2", "> outfit copy 2", "> outfit copy 2 5 6",
            "outfits open", "> outfit copy 2 5", "outfits part Top 77", "outfits close",
            "> outfit copy 1 5", "> outfit 5", "avatar", "> outfit copy 2 5", "avatar");

        const string usage = "! Usage: outfit copy <from> <to>, like outfit copy 2 5.";
        var replies = Replies(output);
        Assert.Equal(new[]
        {
            "! That's the same slot.", usage, usage, "! Close the outfit screen first.",
            "Copied slot 1 into slot 5.", "Wearing slot 5.",
        }, replies.Take(6));
        // Slot 1 as edited and worn, then slot 2's own top.
        Assert.Contains("; Top 77 (1);", replies[6]);
        // Slot 5 is worn by then, so copying into it also puts the copy on.
        Assert.Equal("Copied slot 2 into slot 5. You're wearing it now.", replies[7]);
        Assert.Contains("; Top 3 (2);", replies[8]);
    }

    [Fact]
    public void WhileTheModIsOff_EveryReplySaysSo()
    {
        using var game = new GameFolder(blueSage: true);
        game.Write(BlueSageTests.Settings, BlueSageTests.SlotsOn);

        // Each of the five commands gets the same reply while the mod stands down.
        string output = game.Run("frame", "> outfit list", "> outfit 2", "> outfit next", "> outfit copy 1 4", "> outfit nobody");

        Assert.Equal(Enumerable.Repeat(Off, 5), Replies(output));
    }

    /// <summary>What the host printed other than log lines.</summary>
    internal static string[] Replies(string output) =>
        output.Split('\n', StringSplitOptions.RemoveEmptyEntries).Where(l => !l.StartsWith('[')).ToArray();
}

/// <summary>The command called directly, before any save is loaded (the host loads it before reading lines).</summary>
[Collection("InProcess")]
public class ConsoleBeforeLoadTests
{
    [Fact]
    public void BeforeTheSaveLoads_EveryReplySaysSo()
    {
        // Register puts "outfit" into ShellLink.Table, whose entry is an object array holding the
        // run delegate at RunIndex.
        ShellCommands.Register();
        var run = (Func<string[], string>)((object[])ShellLink.Table()["outfit"])[ShellLink.RunIndex];
        // Active is set so the reply comes from the missing-save check rather than the mod-off
        // one. It is static and shared with the other InProcess tests, so it is reset in finally.
        Slots.Active = true;
        try
        {
            foreach (var words in new[] { "", "4", "next", "copy 1 4" })
                Assert.Equal("! Your save hasn't loaded yet.", run(words.Split(' ', StringSplitOptions.RemoveEmptyEntries)));
        }
        finally { Slots.Active = false; }
    }
}
