/*
 * Checks the outfit screen's style list as the mod grows it past the game's three rows. Host-run
 * tests read the printed screen items, split into parts at avatar lines, and check row numbers,
 * names, the scroll bar, the wheel and a clicked row. StyleListRuleTests run in process against
 * the game's controller. They swap the console, the log and the slot total, and restore them in
 * finally blocks so later tests see the earlier values. Printed turns the host's item lines into
 * records that the window tests also use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using BepInEx.Logging;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace OutfitSlots.Tests;

/// <summary>The outfit screen's style list, grown to Count rows, from the host.</summary>
public class StyleListTests
{
    private const string Cfg = "cylatec.ontogether.outfitslots.cfg";

    [Fact]
    public void StyleList_ShowsNineRowsScrollsByWheelAndWearsAClickedRow()
    {
        using var game = new GameFolder();
        // DebugLog makes the mod print the list's layout, which the last checks look for.
        game.Write(Cfg, "[Debug]\nDebugLog = true\n");
        game.Write("OutfitSlots.json", StoreFile.Text(1, 1,
            Enumerable.Range(4, 27).Select(s => (s, "Look " + s, (CustomizationDataIDs3)null)).ToArray()));
        Directory.CreateDirectory(Path.Combine(game.Root, "Save"));
        // The game's save supplies the first three style names, shown on rows 1-3.
        File.WriteAllText(Path.Combine(game.Root, "Save", "PlayerData.json"), "{\"StyleNames\":[\"Red\",\"Blue\",\"Green\"]}");

        // Each avatar command splits the output. Part 0 is the list as opened, part 1 is after one
        // wheel notch, and part 2 is after the click.
        string output = game.Run("outfits open", "outfits list", "screen", "avatar",
            "move 580 900", "wheel -1", "screen", "avatar", "click 580 1040", "screen",
            "outfits close", "outfits open", "outfits list");
        var parts = Printed.Parts(output);

        // Rows 1 to 9 with their numbers and names, a bar, and the whole list on the screen.
        Assert.Equal(Printed.Numbers(1, 9), Printed.Texts(parts[0], "ui text", 32, 40));
        Assert.Equal(new[] { "Red", "Blue", "Green" }.Concat(Enumerable.Range(4, 6).Select(s => "Look " + s)),
                     Printed.Texts(parts[0], "ui text", 288, 40));
        var bar = Bar(parts[0]);
        // The bar is a track and a thumb, both 6 wide, which start at the same Y when the list is
        // at the top.
        Assert.Equal(2, bar.Count);
        Assert.Equal(bar[0].Y, bar[1].Y);
        // Every ui item ends within the 1080-pixel screen height.
        Assert.All(Printed.Items(parts[0]).Where(i => i.Kind.StartsWith("ui")), i => Assert.InRange(i.Y + i.H, 0, 1080));
        Assert.Equal("40", Number(parts[0]).Size);

        // One notch down: rows 4 to 12, the thumb lower on the track.
        Assert.Equal(Printed.Numbers(4, 9), Printed.Texts(parts[1], "ui text", 32, 40));
        Assert.True(Bar(parts[1])[1].Y > bar[1].Y);

        // Row 12 clicked: slot 12 worn, its number at four fifths of the size.
        Assert.Contains("click: ui OutfitSlots Row 12", parts[2]);
        // The two-digit number drops from 40 to 32, four fifths of its size.
        Assert.Equal(("12", "32"), (Number(parts[2]).Text, Number(parts[2]).Size));
        Assert.Equal(12, (int)StoreFile.Read(game)["SelectedSlot"]);

        // DebugLog: the list's layout, once for the screen however often it opens.
        Assert.Single(Regex.Matches(output, "The outfit screen's style list:"));
        // The layout dump lists rows outside the view too; row 30 appears there marked off.
        Assert.Contains("    OutfitSlots Row 30 (off) ", output);
    }

    [Fact]
    public void CountNine_ShowsNineRowsAndDoesNotScroll()
    {
        using var game = new GameFolder();
        game.Write(Cfg, "[Slots]\nCount = 9\n");

        string output = game.Run("outfits open", "outfits list", "move 580 900", "wheel -1", "screen");

        // With Count 9, all nine rows fit, so the wheel changes nothing and no bar is made.
        Assert.Equal(Printed.Numbers(1, 9), Printed.Texts(output, "ui text", 32, 40));
        Assert.Empty(Bar(output));
        Assert.Contains("Added rows 4-9 to the outfit screen's style list", output);
        Assert.DoesNotContain("rows at a time", output);
    }

    [Fact]
    public void Wheel_MovesThreeRowsANotchAndStopsAtBothEnds_FromTheWornRow()
    {
        using var game = new GameFolder();
        game.Write("OutfitSlots.json", StoreFile.Text(20, 1, (20, "Party", StoreFile.Outfit(5))));

        string output = game.Run("outfits open", "outfits list", "screen", "avatar", "move 580 900",
            "wheel 1", "screen", "avatar", "wheel 10", "screen", "avatar", "wheel -1", "screen", "avatar",
            "wheel -20", "screen", "avatar", "wheel 1", "screen");

        // Opened on the worn row 20, centred; then up 3, to the top, down 3, to the bottom, up 3.
        var firsts = Printed.Parts(output).Select(p => Printed.Texts(p, "ui text", 32, 40)).ToList();
        // Each view holds exactly nine rows, even at either end of the list.
        Assert.All(firsts, rows => Assert.Equal(9, rows.Length));
        // Row 20 centred gives first row 16 (rows 16-24). Up 3 gives 13. Ten notches up stop at 1.
        // Down 3 gives 4. Twenty notches down stop at 22, the last start for nine of 30 rows. Up 3
        // gives 19.
        Assert.Equal(new[] { "16", "13", "1", "4", "22", "19" }, firsts.Select(rows => rows[0]));
    }

    /// <summary>
    /// Only images exactly 6 wide are taken to be the track and the thumb.
    /// </summary>
    private static List<Printed.Item> Bar(string part) =>
        Printed.Items(part).Where(i => i.Kind == "ui image" && i.W == 6).ToList();

    /// <summary>The screen's style number, on the button that opens the list.</summary>
    private static Printed.Item Number(string part) =>
        Printed.Items(part).Single(i => i.Kind == "ui text" && i.W == 360 && i.H == 60);
}

/// <summary>The style list's rules that need no start: the fallback rows and the style number's size.</summary>
[Collection("InProcess")]
public class StyleListRuleTests
{
    /// <summary>
    /// These field refs read the controller's private row text and background lists, the lists
    /// Prepare lengthens.
    /// </summary>
    private static readonly AccessTools.FieldRef<CustomizationUIController, List<TextMeshProUGUI>> Texts =
        AccessTools.FieldRefAccess<CustomizationUIController, List<TextMeshProUGUI>>("_styleTexts");
    private static readonly AccessTools.FieldRef<CustomizationUIController, List<GameObject>> Bgs =
        AccessTools.FieldRefAccess<CustomizationUIController, List<GameObject>>("_styleSelectedBgs");

    [Fact]
    public void UnexpectedList_FallsBackToHiddenStandInsWithAWarning()
    {
        // The console, the log and the total are shared state, so they are saved here and restored
        // in finally.
        var (console, log, total) = (Console.Out, Plugin.Log, Slots.Total);
        var written = new StringWriter();
        // Warnings are captured from the console, where the checks below look for them.
        Console.SetOut(written);
        Plugin.Log = new ManualLogSource("Outfit Slots");
        Slots.SetTotal(30);
        try
        {
            // Two rows instead of three; three rows that no layout group lays out, so can't scroll.
            var twoRows = new GameObject("Screen").AddComponent<CustomizationUIController>();
            // Dropping the third text leaves the list with two rows, one fewer than expected.
            Texts(twoRows).RemoveAt(2);
            var unlaid = new GameObject("Screen").AddComponent<CustomizationUIController>();
            // Without the vertical layout group the rows aren't laid out, so the list can't
            // scroll.
            UnityEngine.Object.DestroyImmediate(unlaid.GetComponentInChildren<VerticalLayoutGroup>(true));

            foreach (var screen in new[] { twoRows, unlaid })
            {
                Dropdown.Prepare(screen);
                // Both broken screens still end up with 30 texts and 30 backgrounds, one per slot,
                // but every row past the third stays inactive.
                Assert.Equal(30, Texts(screen).Count);
                Assert.Equal(30, Bgs(screen).Count);
                Assert.All(Texts(screen).Skip(3), t => Assert.False(t.gameObject.activeInHierarchy));
                Assert.Equal(3, Texts(screen)[0].transform.parent.parent.childCount);
                UnityEngine.Object.DestroyImmediate(screen.gameObject);
            }
            Assert.Contains("style list has 2 rows, not the 3 this mod expects, so slots 4-30 are only in the quick-swap window", written.ToString());
            Assert.Contains("style list isn't built the way this mod expects, so it can't scroll", written.ToString());
        }
        finally { Console.SetOut(console); Plugin.Log = log; Slots.SetTotal(total); }
    }

    [Fact]
    public void ScrollThumb_StaysOnTheTrackWithFewerRowsThanShownOrNone()
    {
        // Three rows with nine shown, and zero rows, both leave nothing to scroll.
        foreach (int count in new[] { 3, 0 })
        {
            var panel = new GameObject("Panel", typeof(RectTransform));
            var rows = Enumerable.Range(0, count).Select(i => new GameObject("Row " + i)).ToList();
            StyleListScroll.Add(panel, null, rows, 9);
            var thumb = (RectTransform)panel.transform.Find("OutfitSlots Scroll Track/OutfitSlots Scroll Thumb");
            // In both cases the thumb's anchors span the whole track, 0 to 1.
            Assert.Equal((0f, 1f), (thumb.anchorMin.y, thumb.anchorMax.y));
            UnityEngine.Object.DestroyImmediate(panel);
        }
    }

    [Fact]
    public void FitNumber_ScalesFromTheSizeTheNumberFirstHad()
    {
        int total = Slots.Total;
        Slots.SetTotal(30);
        var data = new GameObject("Data").AddComponent<DataManager>();
        // SelectedStyleIndex is zero-based, so 9 is style 10, a two-digit number.
        data.PlayerDataZip = new PlayerDataZip { SelectedStyleIndex = 9 };
        // Game.Data is static, so it is set for FitNumber and cleared in finally.
        Game.Data = data;
        var screen = new GameObject("Screen").AddComponent<CustomizationUIController>();
        try
        {
            var number = (TextMeshProUGUI)AccessTools.Field(typeof(CustomizationUIController), "_styleNumText").GetValue(screen);
            float size = number.fontSize;
            // Style 10 twice stays at four fifths; style 9 is back to the first size.
            Dropdown.FitNumber(screen);
            Dropdown.FitNumber(screen);
            // Two calls give four fifths of the first size, not 0.64 of it, so each call scales
            // from the original size.
            Assert.Equal(size * .8f, number.fontSize);
            data.PlayerDataZip.SelectedStyleIndex = 8;
            Dropdown.FitNumber(screen);
            // Index 8 is style 9, a single digit, so the number goes back to its first size.
            Assert.Equal(size, number.fontSize);
        }
        finally
        {
            Game.Data = null;
            UnityEngine.Object.DestroyImmediate(screen.gameObject);
            UnityEngine.Object.DestroyImmediate(data.gameObject);
            Slots.SetTotal(total);
        }
    }
}

/// <summary>
/// What the host printed: the parts between <c>avatar</c> lines (the tests' separator between two
/// <c>screen</c>s), and the items a <c>screen</c> listed, e.g. <c>ui text 416,672 32x40 "1" size 30</c>.
/// </summary>
internal static class Printed
{
    /// <summary>
    /// X, Y, W and H are whole pixels. Text and Size are empty strings when the line has no such
    /// field.
    /// </summary>
    public sealed record Item(string Kind, int X, int Y, int W, int H, string Text, string Size);

    /// <summary>
    /// The kind is gui or ui followed by one word, and positions may be negative. A quoted text
    /// (shortest match) and a size may each be absent. A trailing \r is allowed, and Multiline
    /// anchors each line.
    /// </summary>
    private static readonly Regex ItemLine =
        new(@"^(gui \w+|ui \w+) (-?\d+),(-?\d+) (\d+)x(\d+)(?: ""(.*?)"")?(?: size (\S+))?\r?$", RegexOptions.Multiline);

    /// <summary>
    /// The avatar lines are removed, so n avatar lines give n+1 parts.
    /// </summary>
    public static string[] Parts(string output) => Regex.Split(output, @"^avatar: .*\n", RegexOptions.Multiline);

    public static List<Item> Items(string part) => ItemLine.Matches(part).Select(m => new Item(m.Groups[1].Value,
        int.Parse(m.Groups[2].Value), int.Parse(m.Groups[3].Value), int.Parse(m.Groups[4].Value),
        int.Parse(m.Groups[5].Value), m.Groups[6].Value, m.Groups[7].Value)).ToList();

    /// <summary>
    /// Matches need both the kind and the exact width and height; texts come back in printed order.
    /// </summary>
    public static string[] Texts(string part, string kind, int w, int h) =>
        Items(part).Where(i => i.Kind == kind && i.W == w && i.H == h).Select(i => i.Text).ToArray();

    public static string[] Numbers(int first, int count) =>
        Enumerable.Range(first, count).Select(n => n.ToString()).ToArray();
}
