/*
 * Answers questions about the game's current state for the rest of the mod: the DataManager
 * singleton, fetched lazily and cached; the customization controller, which is assigned from
 * outside; whether the active scene is the world scene; and whether a controller's customization
 * panel is active.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OutfitSlots;

/// <summary>
/// What the game knows right now: its DataManager, the scene it's on and whether the outfit
/// screen is open.
/// </summary>
internal static class Game
{
    private static DataManager? _data;
    public static CustomizationUIController? Customization;

    public static DataManager? Data
    {
        get
        {
            // Unity's == null is also true for a destroyed DataManager, so a stale cache triggers
            // a fresh singleton lookup.
            if (_data == null) _data = MonoSingleton<DataManager>.I;
            return _data;
        }
        set => _data = value;
    }
    /// <summary>Whether the world scene is the active one.</summary>
    public static bool InWorld => SceneManager.GetActiveScene().buildIndex == WorldScene;
    private const int WorldScene = 2;

    public static bool IsOpen(CustomizationUIController screen)
    {
        var panelObject = PanelField(screen);
        // activeInHierarchy is false when the panel or any of its parents is inactive.
        return panelObject != null && panelObject.activeInHierarchy;
    }
    private static readonly AccessTools.FieldRef<CustomizationUIController, GameObject> PanelField =
        AccessTools.FieldRefAccess<CustomizationUIController, GameObject>("_customizationPanel");

    /// <summary>The same question for whichever screen is current; false when there is none.</summary>
    public static bool ScreenOpen => Customization is { } screen && IsOpen(screen);
}
