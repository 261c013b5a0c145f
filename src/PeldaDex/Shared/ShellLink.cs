/*
 * Keeps a command table and two counters in AppDomain data slots under fixed string keys. Add
 * registers a subcommand as an object array read through the Index constants. HandBackKeys and
 * HandBackCount count handback presses. MarkConsoleTyping and ConsoleTyping record the frame on
 * which the console last had the keyboard. Only ints, strings, Hashtables and delegates are
 * stored, so any assembly reading the same key sees the same data.
 */
using System;
using System.Collections;

namespace PeldaDex.Shared;

/// <summary>
/// How a mod puts its subcommands into the game's bubble shell.
/// 
/// The list lives on AppDomain.CurrentDomain, the one place every assembly in the game agrees on:
/// this file is compiled separately into each mod, so their copies of its types are different
/// types that cannot be named to each other, and a static field would be a second empty list in
/// each assembly. What is stored are ordinary collections and delegates, which every one of the
/// game's assemblies understands.
/// </summary>
internal static class ShellLink
{
    public const string CommandsKey = "PeldaDex.BubbleShell.Commands";
    /// <summary>
    /// These are positions within each entry's object array; Size is its length, five, matching the
    /// array Add builds.
    /// </summary>
    public const int ModIndex = 0, UsageIndex = 1, HelpIndex = 2, RunIndex = 3, CompleteIndex = 4, Size = 5;

    public static void Add(string name, string mod, string usage, string help,
        Func<string[], string> run, Func<string[], int, string[]?>? complete = null)
        => Table()[name.ToLowerInvariant()] = new object?[] { mod, usage, help, run, complete };


    /// <summary>
    /// The number of handback presses made so far. Counted rather than flagged, so two presses
    /// on the same frame are both seen. Stored on the AppDomain like the list, and for the same reason.
    /// </summary>
    public const string HandBackKey = "PeldaDex.BubbleShell.HandBack";
    public static void HandBackKeys()
        => AppDomain.CurrentDomain.SetData(HandBackKey, AppDomain.CurrentDomain.GetData(HandBackKey) is int n ? n + 1 : 1);
    public static int HandBackCount
        => AppDomain.CurrentDomain.GetData(HandBackKey) is int n ? n : 0;


    /// <summary>
    /// Whether the console currently owns the keyboard: it was marked as typing on this frame or
    /// the one before. A mod's hotkey reads this and stands down rather than triggering.
    /// </summary>
    public const string TypingKey = "PeldaDex.BubbleShell.TypingFrame";
    public static void MarkConsoleTyping() => AppDomain.CurrentDomain.SetData(TypingKey, UnityEngine.Time.frameCount);
    public static bool ConsoleTyping
        => AppDomain.CurrentDomain.GetData(TypingKey) is int at && UnityEngine.Time.frameCount - at <= 1;


    /// <summary>The console's list of what names it knows, keyed by lowercased name.</summary>
    public static Hashtable Table()
    {
        var table = AppDomain.CurrentDomain.GetData(CommandsKey) as Hashtable;
        // The table is created by whichever assembly asks first; every later caller finds that
        // same table.
        if (table == null)
        {
            table = new Hashtable();
            AppDomain.CurrentDomain.SetData(CommandsKey, table);
        }
        return table;
    }
}
