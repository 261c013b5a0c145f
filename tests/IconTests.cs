/*
 * Tests the mod's icon in the bar box at 1870,1030, 40 by 40. Hovering shows its tip and a left
 * click toggles the outfit window. A right click wears the next slot that holds an outfit, and
 * after a scene change nothing is drawn and clicks reach the game. The host prints its drawing,
 * clicks and avatar as lines, which the tests split and search.
 */
using System.Linq;
using Xunit;

namespace OutfitSlots.Tests;

/// <summary>The mod's icon in the shared bar at the bottom-right.</summary>
public class IconTests
{
    /// <summary>
    /// Right-clicks the centre of the icon box.
    /// </summary>
    private const string OnIcon = "rclick 1890 1050";

    [Fact]
    public void Icon_ShowsItsTip_TogglesTheWindow_WearsTheNextOutfit_InTheWorldOnly()
    {
        using var game = new GameFolder();

        // Split at each click's reply: [0] before the first click, then one part a click.
        string[] steps = game.Run("frame", "move 1890 1050", "screen", "click 1890 1050", "screen", "click 1890 1050", "screen",
            OnIcon, "avatar", OnIcon, "avatar", OnIcon, "avatar", "scene 1", "screen", "click 1890 1050").Split("\nclick: ");

        // Hovering before any click draws the box, the untinted icon and the tip.
        Assert.Contains("gui box 1870,1030 40x40", steps[0]);
        Assert.Contains("gui texture 1874,1034 32x32\n", steps[0]);
        Assert.Contains("\"Outfit Slots (F2)\\nRight-click: next outfit\"", steps[0]);
        Assert.Contains("OUTFIT SLOTS", steps[1]);
        Assert.DoesNotContain("OUTFIT SLOTS", steps[2]);
        // The game's starter outfits have tops 1, 3 and 5: slots 2, 3, then round to 1.
        Assert.Equal(new[] { "Top 3 (2)", "Top 5 (3)", "Top 1 (1)" }, steps.Skip(3).Take(3).Select(s => Top(Avatar(s))));
        // steps[5] also holds "scene 1" and "screen", after which no GUI is drawn at all.
        Assert.DoesNotContain("gui ", steps[5]);
        // With the icon gone, the last click goes to the game.
        Assert.StartsWith("no ui, the game took it", steps[6]);
    }

    [Fact]
    public void RightClick_SkipsEmptyExtraSlots_AndWrapsRound()
    {
        using var game = new GameFolder();
        // Of the extra slots only 5 and 30 hold outfits, and the first avatar line shows slot 30
        // worn.
        game.Write("OutfitSlots.json", StoreFile.Text(30, 1, (5, "", StoreFile.Outfit(55)), (30, "", StoreFile.Outfit(77))));

        string[] avatars = game.Run("frame", "avatar", OnIcon, "avatar", OnIcon, OnIcon, OnIcon, "avatar", OnIcon, "avatar")
            .Split('\n').Where(l => l.StartsWith("avatar: ")).ToArray();

        // 30, round to 1, then 2 and 3 and past the empty 4 to 5, then past 6-29 to 30.
        Assert.Equal(new[] { "Top 77 (0)", "Top 1 (1)", "Top 55 (0)", "Top 77 (0)" }, avatars.Select(Top));
    }

    [Fact]
    public void IconClick_IsKeptFromTheGame_EvenWithTheModStandingDown()
    {
        // The mod stands down here, yet a click on the icon still doesn't reach the game, while
        // one at 100,100 does.
        using var game = new GameFolder(blueSage: true);
        game.Write(BlueSageTests.Settings, BlueSageTests.SlotsOn);

        string output = game.Run("frame", "click 1890 1050", "click 100 100");

        Assert.Contains("click: ui Area, the game did not take it\nclick: no ui, the game took it\n", output);
    }

    [Fact]
    public void ShowIconOff_NoIcon()
    {
        using var game = new GameFolder();
        // With the icon off, F2 still opens the window, and the click at the icon spot reaches the
        // game.
        game.Write("cylatec.ontogether.outfitslots.cfg", "[Display]\nShowIcon = false\n");

        string output = game.Run("frame", "click 1890 1050", "key F2", "screen");

        Assert.Contains("click: no ui, the game took it", output);
        Assert.Contains("OUTFIT SLOTS", output);
        Assert.DoesNotContain("gui texture", output);
    }

    /// <summary>
    /// Single throws unless exactly one avatar line is in the part, so each part must hold one
    /// "avatar" output.
    /// </summary>
    private static string Avatar(string output) => output.Split('\n').Single(l => l.StartsWith("avatar: "));

    private static string Top(string avatar) => avatar.Split("; ").Single(p => p.StartsWith("Top "));
}
