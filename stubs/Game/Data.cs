// Stand-in for the game's own classes (written for this project, not the game's code): the outfit
// data types and the save object. Outfits round-trip through Newtonsoft JSON.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;

/// <summary>The body parts an outfit shapes and colours.</summary>
public enum AppearanceType { Body, Face, Eyes, Hair }

/// <summary>The garments an outfit shapes and colours.</summary>
public enum OutfitType { Top, Bottom, Shoes, Hat }

/// <summary>One part of an outfit: its shape and its colours.</summary>
public class ShapeAndColorsData
{
    public int ShapeIndex;
    public List<int> ColorIndexes;

    public ShapeAndColorsData() { }

    public ShapeAndColorsData(int shape, List<int> colorIndexes)
    {
        ShapeIndex = shape;
        ColorIndexes = colorIndexes;
    }

    internal ShapeAndColorsData Copy() =>
        new ShapeAndColorsData(ShapeIndex, ColorIndexes == null ? null : new List<int>(ColorIndexes));

    internal static Dictionary<T, ShapeAndColorsData> CopyAll<T>(Dictionary<T, ShapeAndColorsData> parts)
    {
        var copy = new Dictionary<T, ShapeAndColorsData>();
        if (parts != null)
            foreach (var part in parts) copy[part.Key] = part.Value?.Copy();
        return copy;
    }
}

/// <summary>An outfit as the save stores it.</summary>
public class CustomizationDataIDs3
{
    public bool IsFullBody;
    public Dictionary<AppearanceType, ShapeAndColorsData> AppearanceToShapeAndColors =
        new Dictionary<AppearanceType, ShapeAndColorsData>();
    public Dictionary<OutfitType, ShapeAndColorsData> OutfitToShapeAndColors =
        new Dictionary<OutfitType, ShapeAndColorsData>();

    public CustomizationDataIDs3() { }

    public CustomizationDataIDs3(CustomizationData data)
    {
        if (data == null) return;
        IsFullBody = data.IsFullBody;
        AppearanceToShapeAndColors = ShapeAndColorsData.CopyAll(data.AppearanceToShapeAndColors);
        OutfitToShapeAndColors = ShapeAndColorsData.CopyAll(data.OutfitToShapeAndColors);
    }
}

/// <summary>An outfit as the game wears and edits it.</summary>
public class CustomizationData
{
    public bool IsFullBody;
    public Dictionary<AppearanceType, ShapeAndColorsData> AppearanceToShapeAndColors;
    public Dictionary<OutfitType, ShapeAndColorsData> OutfitToShapeAndColors;

    public CustomizationData(CustomizationDataIDs3 ids)
    {
        IsFullBody = ids != null && ids.IsFullBody;
        AppearanceToShapeAndColors = ShapeAndColorsData.CopyAll(ids?.AppearanceToShapeAndColors);
        OutfitToShapeAndColors = ShapeAndColorsData.CopyAll(ids?.OutfitToShapeAndColors);
    }

    public CustomizationData(CustomizationData data)
    {
        IsFullBody = data != null && data.IsFullBody;
        AppearanceToShapeAndColors = ShapeAndColorsData.CopyAll(data?.AppearanceToShapeAndColors);
        OutfitToShapeAndColors = ShapeAndColorsData.CopyAll(data?.OutfitToShapeAndColors);
    }

    /// <summary>One line, e.g. "full body no; Body 2 (1,2); Face 1 (0); ...; Top 3 (4,5); ...".</summary>
    public string Describe()
    {
        var parts = new List<string> { "full body " + (IsFullBody ? "yes" : "no") };
        foreach (AppearanceType part in Enum.GetValues(typeof(AppearanceType)))
            parts.Add(Describe(part, AppearanceToShapeAndColors));
        foreach (OutfitType part in Enum.GetValues(typeof(OutfitType)))
            parts.Add(Describe(part, OutfitToShapeAndColors));
        return string.Join("; ", parts);
    }

    private static string Describe<T>(T part, Dictionary<T, ShapeAndColorsData> parts) =>
        parts != null && parts.TryGetValue(part, out var data) && data != null
            ? $"{part} {data.ShapeIndex} ({string.Join(",", data.ColorIndexes ?? new List<int>())})"
            : part + " none";
}

/// <summary>The player's save: three outfits, their names and which one is worn.</summary>
public class PlayerDataZip
{
    public int SelectedStyleIndex;
    public List<string> StyleNames = new List<string> { "", "", "" };
    public CustomizationDataIDs3 CustomizationDataIDsDict = new CustomizationDataIDs3();
    public CustomizationDataIDs3 CustomizationDataIDs1Dict = new CustomizationDataIDs3();
    public CustomizationDataIDs3 CustomizationDataIDs2Dict = new CustomizationDataIDs3();

    /// <summary>The outfit of the selected style: 1 and 2 pick their own, anything else the first.</summary>
    [JsonIgnore]
    public CustomizationDataIDs3 CurrentCustomizationDataIDs
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        get
        {
            switch (SelectedStyleIndex)
            {
                case 1: return CustomizationDataIDs1Dict;
                case 2: return CustomizationDataIDs2Dict;
                default: return CustomizationDataIDsDict;
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        set
        {
            switch (SelectedStyleIndex)
            {
                case 1: CustomizationDataIDs1Dict = value; break;
                case 2: CustomizationDataIDs2Dict = value; break;
                default: CustomizationDataIDsDict = value; break;
            }
        }
    }
}
