// Stand-in for the game's own classes (written for this project, not the game's code): the save
// manager. Saves are indented Newtonsoft JSON under Application.persistentDataPath:
// PlayerData.json, PlayerData.old.json and Backup/PlayerData.json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using UnityEngine;

/// <summary>Loads and writes the player's save and holds the outfit being worn.</summary>
public class DataManager : MonoSingleton<DataManager>
{
    public PlayerDataZip PlayerDataZip;
    public CustomizationData CustomizationData;

    private static string Folder => Application.persistentDataPath ?? "";
    private static string MainFile => Path.Combine(Folder, "PlayerData.json");
    private static string OldFile => Path.Combine(Folder, "PlayerData.old.json");
    private static string BackupFile => Path.Combine(Folder, "Backup", "PlayerData.json");

    private static readonly JsonSerializerSettings Reading =
        new JsonSerializerSettings { ObjectCreationHandling = ObjectCreationHandling.Replace };

    /// <summary>Reads the save (or starts a new one) and puts its worn outfit on.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void LoadPlayerData()
    {
        var zip = new PlayerDataZip();
        LoadZipDataStatus(ref zip);
        PlayerDataZip = zip;
        CustomizationData = new CustomizationData(zip.CurrentCustomizationDataIDs);
    }

    /// <summary>True when the save file was read; otherwise playerData becomes a new save.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private bool LoadZipDataStatus(ref PlayerDataZip playerData)
    {
        PlayerDataZip read = null;
        try
        {
            if (File.Exists(MainFile))
                read = JsonConvert.DeserializeObject<PlayerDataZip>(File.ReadAllText(MainFile), Reading);
        }
        catch (Exception) { read = null; }
        if (read == null)
        {
            playerData = NewSave();
            return false;
        }
        var fresh = NewSave();
        if (read.StyleNames == null) read.StyleNames = new List<string>();
        while (read.StyleNames.Count < 3) read.StyleNames.Add("");
        if (read.CustomizationDataIDsDict == null) read.CustomizationDataIDsDict = fresh.CustomizationDataIDsDict;
        if (read.CustomizationDataIDs1Dict == null) read.CustomizationDataIDs1Dict = fresh.CustomizationDataIDs1Dict;
        if (read.CustomizationDataIDs2Dict == null) read.CustomizationDataIDs2Dict = fresh.CustomizationDataIDs2Dict;
        playerData = read;
        return true;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SavePlayerZipData() => Write(MainFile, Serialize());

    /// <summary>The save kept in the previous file name.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void SaveOldPlayerZipData() => Write(OldFile, Serialize());

    /// <summary>Writes a backup over two steps: the save is read in the first, written in a later one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public IEnumerator SaveBackupZipData()
    {
        string text = Serialize();
        yield return null;
        Write(BackupFile, text);
    }

    private string Serialize() => JsonConvert.SerializeObject(PlayerDataZip, Formatting.Indented);

    private static void Write(string path, string text)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(path)));
        File.WriteAllText(path, text);
    }

    /// <summary>A new player's save: three different complete outfits, unnamed, the first worn.</summary>
    private static PlayerDataZip NewSave() => new PlayerDataZip
    {
        CustomizationDataIDsDict = StarterOutfit(0),
        CustomizationDataIDs1Dict = StarterOutfit(1),
        CustomizationDataIDs2Dict = StarterOutfit(2),
    };

    private static CustomizationDataIDs3 StarterOutfit(int style)
    {
        var outfit = new CustomizationDataIDs3();
        foreach (AppearanceType part in Enum.GetValues(typeof(AppearanceType)))
            outfit.AppearanceToShapeAndColors[part] =
                new ShapeAndColorsData(style + (int)part, new List<int> { style, (int)part });
        foreach (OutfitType part in Enum.GetValues(typeof(OutfitType)))
            outfit.OutfitToShapeAndColors[part] =
                new ShapeAndColorsData(2 * style + (int)part + 1, new List<int> { style + (int)part + 1 });
        return outfit;
    }
}
