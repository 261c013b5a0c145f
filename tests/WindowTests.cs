/*
 * Drives the quick-swap window through the host with keys, clicks, chat and cursor states. It
 * checks the window's gui labels, which slot gets worn, what reaches the game's save, and whether
 * the game also took each click. Row1, Row2 and Header are fixed screen points on the panel.
 * RowTexts gathers the labels that share a Y with a given row number, so a row reads number, name
 * and state from left to right.
 */
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Xunit;

namespace OutfitSlots.Tests;

/// <summary>The quick-swap window, from the host (1920x1080: the panel at the right, rows 31 apart).</summary>
public class WindowTests
{
    private const string Title = "\"<b>OUTFIT SLOTS</b>\"";
    private const string Row1 = "click 1700 625", Row2 = "click 1700 655", Header = "click 1700 590";

    [Fact]
    public void Window_ListsTheSlotsAndWearsAClickedOne()
    {
        using var game = new GameFolder();

        string output = game.Run("key F2", "screen", "avatar", Row2, "screen", "avatar", "key F2", "screen");
        var parts = Printed.Parts(output);

        Assert.Contains(Title, parts[0]);
        Assert.Contains("\"F2 to close\"", parts[0]);
        // Labels 26x28 are row numbers; twelve rows are shown.
        Assert.Equal(Printed.Numbers(1, 12), Printed.Texts(parts[0], "gui label", 26, 28));
        Assert.Contains("wearing", RowTexts(parts[0], "1"));
        // Labels 165x28 are names. Rows 1-3 are skipped, and every row from 4 to 12 reads empty on
        // a fresh start.
        Assert.Equal(Enumerable.Repeat("empty", 9), Printed.Texts(parts[0], "gui label", 165, 28).Skip(3));
        Assert.Contains("\"Click an outfit to put it on\"", parts[0]);

        // Row 2 clicked: worn, said on the status line, on the avatar and in the game's save; the
        // game did not take the click.
        Assert.Contains(", the game did not take it", parts[1]);
        Assert.Contains("wearing", RowTexts(parts[1], "2"));
        Assert.Contains("\"Wearing slot 2\"", parts[1]);
        var save = JsonConvert.DeserializeObject<PlayerDataZip>(File.ReadAllText(Path.Combine(game.Root, "Save", "PlayerData.json")));
        // SelectedStyleIndex is zero-based, so slot 2 is saved as 1.
        Assert.Equal(1, save.SelectedStyleIndex);
        // The avatar line must match the description built from the save's dictionary, so the
        // avatar and the save agree.
        Assert.Contains("avatar: " + new CustomizationData(save.CustomizationDataIDs1Dict).Describe() + "\n", output);

        // F2 again closes it.
        Assert.DoesNotContain(Title, parts[2]);
    }

    [Fact]
    public void Key_StandsDownWhileChatIsTyping()
    {
        using var game = new GameFolder();

        var parts = Printed.Parts(game.Run("chat on", "key F2", "screen", "avatar", "chat off", "key F2", "screen"));

        Assert.DoesNotContain(Title, parts[0]);
        Assert.Contains(Title, parts[1]);
    }

    [Fact]
    public void CloseAfterSwap_ClosesOnlyOnAWearingReply()
    {
        using var game = new GameFolder();
        game.Write("cylatec.ontogether.outfitslots.cfg", "[Display]\nCloseAfterSwap = true\n");

        // Clicking Row1, already worn, draws the already-wearing reply and leaves the window open.
        // Clicking Row2 wears it and closes the window.
        var parts = Printed.Parts(game.Run("key F2", Row1, "screen", "avatar", Row2, "screen"));

        Assert.Contains("\"You're already wearing slot 1\"", parts[0]);
        Assert.Contains(Title, parts[0]);
        Assert.DoesNotContain(Title, parts[1]);
    }

    [Fact]
    public void PastTwelveSlots_TheListOpensScrolledToTheWornRow()
    {
        using var game = new GameFolder();
        game.Write("OutfitSlots.json", StoreFile.Text(20, 1, (20, "Party", StoreFile.Outfit(5))));

        string output = game.Run("key F2", "screen");

        // With worn row 20 and twelve rows shown, the list opens at row 9, putting row 20 last in
        // view.
        Assert.Equal(Printed.Numbers(9, 12), Printed.Texts(output, "gui label", 26, 28));
        Assert.Equal(new[] { "20", "Party", "wearing" }, RowTexts(output, "20"));
    }

    [Fact]
    public void Panel_KeepsClicksFromTheGameOnlyWhileDrawn_NotWhileCursorLockedOrOutfitScreenOpen()
    {
        using var game = new GameFolder();

        string output = game.Run("key F2", Header, "cursor locked", "screen", Header, "avatar", "cursor free", "screen",
            "avatar", "outfits open", "screen", Header, "avatar", "outfits close", "screen");
        var parts = Printed.Parts(output);

        // The panel is drawn after F2, hidden while the cursor is locked, drawn again when the
        // cursor is free, hidden while the outfit screen is open, and drawn once it closes.
        Assert.Equal(new[] { false, true, false, true }, parts.Select(p => p.Contains(Title)));
        // Three Header clicks: the first, with the panel drawn, is kept from the game; the one
        // while the cursor is locked and the one while the outfit screen is open reach it.
        Assert.Equal(new[] { "did not take it", "took it", "took it" },
                     Regex.Matches(output, "^click: .*the game (.*)$", RegexOptions.Multiline).Select(m => m.Groups[1].Value));
    }

    /// <summary>The labels on the row whose number is given, left to right.</summary>
    private static string[] RowTexts(string part, string number)
    {
        var items = Printed.Items(part).Where(i => i.Kind == "gui label").ToList();
        // Single expects exactly one number label with that text in the part.
        int y = items.Single(i => i.W == 26 && i.Text == number).Y;
        return items.Where(i => i.Y == y).OrderBy(i => i.X).Select(i => i.Text).ToArray();
    }
}
