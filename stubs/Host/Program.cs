// Stand-in for the game's executable with BepInEx installed, written for this project: it starts
// the loader and the game's objects on a game folder and plays typed lines from standard input
// (see DESIGN.md, "Typed lines"). Every frame runs through the engine stand-in's EngineLoop.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using UnityEngine.SceneManagement;

internal static class Program
{
    private const string CommandsKey = "PeldaDex.BubbleShell.Commands";
    private const int RunIndex = 3, CompleteIndex = 4;

    private static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.Error.WriteLine("usage: Host <game folder>");
            return 2;
        }
        string game = Path.GetFullPath(args[0]);
        Paths.SetGameRoot(game);
        // In Unity, Application.persistentDataPath is read-only and set by the engine; this host
        // assigns it so that saves go to the Save folder inside the given game folder.
        Application.persistentDataPath = Path.Combine(game, "Save");
        SceneManager.LoadScene(0);

        // As BepInEx does: every plug-in first, then the game's own objects, its save and the world.
        Chainloader.Start();
        var objects = new GameObject("Game");
        objects.AddComponent<TaskManager>();
        objects.AddComponent<InputManager>();
        var data = objects.AddComponent<DataManager>();
        var channel = objects.AddComponent<TextChannelManager>();
        channel.MainCustomizationController = new GameObject("Avatar").AddComponent<CustomizationController>();
        var screen = new GameObject("Customization").AddComponent<CustomizationUIController>();
        data.LoadPlayerData();
        SceneManager.LoadScene(2);
        channel.MainCustomizationController.ApplyCustomization(data.CustomizationData);
        EngineLoop.RunFrame();

        string line;
        while ((line = Console.ReadLine()) != null)
        {
            try
            {
                if (!Play(line, data, screen, channel)) break;
            }
            catch (Exception e) { Console.WriteLine("host: " + line.Trim() + " failed: " + e); }
        }
        EngineLoop.Quit();
        return 0;
    }

    /// <summary>One typed line; false to quit.</summary>
    private static bool Play(string line, DataManager data, CustomizationUIController screen, TextChannelManager channel)
    {
        if (line.StartsWith(">")) { Shell(line.Substring(1)); return true; }
        string[] words = line.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return true;
        string rest = string.Join(" ", words.Skip(1));
        switch (words[0])
        {
            case "quit": return false;
            case "frame": Frames(words.Length > 1 ? int.Parse(words[1]) : 1); break;
            case "key": EngineLoop.PressKey(Enum.Parse<KeyCode>(words[1], true)); Frames(2); break;
            case "click": Click(0, words); break;
            case "rclick": Click(1, words); break;
            case "move": EngineLoop.SetPointer(float.Parse(words[1]), float.Parse(words[2])); Frames(2); break;
            case "wheel": EngineLoop.TurnWheel(float.Parse(words[1])); Frames(2); break;
            case "screen": Console.WriteLine(EngineLoop.Describe().TrimEnd('\n')); break;
            case "scene": SceneManager.LoadScene(int.Parse(words[1])); Frames(2); break;
            case "chat": MonoSingleton<TaskManager>.I.IsWriting = words[1] == "on"; Frames(1); break;
            case "cursor": Cursor.lockState = words[1] == "locked" ? CursorLockMode.Locked : CursorLockMode.None; Frames(1); break;
            case "outfits": Outfits(words, screen); Frames(2); break;
            case "save": data.SavePlayerZipData(); break;
            case "oldsave": data.SaveOldPlayerZipData(); break;
            case "backup":
                IEnumerator steps = data.SaveBackupZipData();
                while (steps.MoveNext()) EngineLoop.RunFrame();
                break;
            case "load": data.LoadPlayerData(); break;
            case "avatar": Console.WriteLine("avatar: " + channel.MainCustomizationController.Current?.Describe()); break;
            default: Console.WriteLine("host: unknown line: " + line.Trim()); break;
        }
        return true;
    }

    private static void Frames(int count) { for (int i = 0; i < count; i++) EngineLoop.RunFrame(); }

    /// <summary>The pointer moves there, a frame runs, the button goes down for one frame, one more runs.</summary>
    private static void Click(int button, string[] words)
    {
        EngineLoop.SetPointer(float.Parse(words[1]), float.Parse(words[2]));
        EngineLoop.RunFrame();
        EngineLoop.PressMouse(button);
        EngineLoop.RunFrame();
        bool taken = MonoSingleton<InputManager>.I.IsMouseButton0Down;
        string ui = EngineLoop.LastUiClick;
        EngineLoop.RunFrame();
        Console.WriteLine("click: " + (ui.Length > 0 ? "ui " + ui : "no ui") + (button == 0 ? taken ? ", the game took it" : ", the game did not take it" : ""));
    }

    private static void Outfits(string[] words, CustomizationUIController screen)
    {
        switch (words.Length > 1 ? words[1] : "")
        {
            case "open": screen.OpenAvatarPanel(); break;
            case "list": screen.ButtonOpenStyleDropdown(); break;
            case "close": screen.CloseAvatarPanel(true); break;
            case "cancel": screen.CloseAvatarPanel(false); break;
            case "part": screen.SetPart(words[2], int.Parse(words[3])); break;
            case "name": screen.SetStyleName(string.Join(" ", words.Skip(2))); break;
            default: Console.WriteLine("host: outfits open|list|close|cancel|part PART N|name TEXT"); break;
        }
    }

    /// <summary>
    /// The bubble shell: reads the command table that ShellLink keeps on the AppDomain. A line
    /// ending in a tab prints the completions of its last word instead of running it.
    /// </summary>
    private static void Shell(string typed)
    {
        bool complete = typed.EndsWith("\t");
        string[] words = typed.Trim().Split(' ', StringSplitOptions.RemoveEmptyEntries);
        var table = AppDomain.CurrentDomain.GetData(CommandsKey) as Hashtable ?? new Hashtable();
        if (words.Length == 0) { Console.WriteLine("shell: " + string.Join(" ", table.Keys.Cast<string>().OrderBy(k => k))); return; }
        var entry = table[words[0].ToLowerInvariant()] as object[];
        if (complete)
        {
            // After a space the word to complete is a new, empty one.
            bool fresh = typed.EndsWith(" \t");
            string last = fresh ? "" : words[^1];
            string[] offered = words.Length == 1 && !fresh
                ? table.Keys.Cast<string>().ToArray()
                : (entry?[CompleteIndex] as Func<string[], int, string[]>)?.Invoke(
                      words.Skip(1).ToArray(), fresh ? words.Length - 1 : words.Length - 2) ?? Array.Empty<string>();
            Console.WriteLine("completions: " + string.Join(" ", offered.Where(o => o.StartsWith(last, StringComparison.OrdinalIgnoreCase))));
            return;
        }
        if (entry == null) { Console.WriteLine("! No command called " + words[0] + "."); return; }
        Console.WriteLine(((Func<string[], string>)entry[RunIndex])(words.Skip(1).ToArray()));
        EngineLoop.RunFrame();
    }
}
