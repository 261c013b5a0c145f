/*
 * The shared row of mod icons at the bottom-right of the world scene. Each mod calls Draw from its
 * OnGUI every frame; Draw makes sure the one bar host exists, records the icon as plain values on
 * the AppDomain and hands back a left or right press on it, hit-tested against where the host last
 * drew it. Only the registered host draws: the icons recorded in the last two frames, in ascending
 * order from the right, a tooltip over the hovered one, and a ClickBlocker over the bar. Patch adds
 * the bar's own postfix to the game's input, under its own Harmony id, so a click on an icon never
 * reaches the world.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace PeldaDex.Shared;

/// <summary>
/// A row of small buttons, one a mod, shared by every PeldaDex mod in the game.
/// </summary>
internal static class IconBar
{
    public enum State { Idle, Panel, Off }
    public enum Click { None, Left, Right }

    public const string HostKey = "PeldaDex.IconBar.Host";
    public const string IconsKey = "PeldaDex.IconBar.Icons";
    /// <summary>Each icon's screen rectangle and the frame it was drawn on: x, y, width, height, frame.</summary>
    public const string RectsKey = "PeldaDex.IconBar.Rects";
    /// <summary>The bar's screen rectangle and the frame it was drawn on: x, y, width, height, frame.</summary>
    public const string AreaKey = "PeldaDex.IconBar.Area";
    private const string HarmonyId = "PeldaDex.Shared.IconBar";
    /// <summary>
    /// Positions in an icon's entry: order, pixels, state, title, key, hint and the frame it was
    /// drawn on.
    /// </summary>
    private const int OrderIndex = 0, PixelsIndex = 1, StateIndex = 2, TitleIndex = 3, KeyIndex = 4, HintIndex = 5, FrameIndex = 6;

    /// <summary>Sizes in the virtual screen of PanelStack.</summary>
    private const float Box = 40f, Picture = 32f, Gap = 6f, Margin = 10f, TipWidth = 220f;
    private const int WorldScene = 2;

    private static ClickBlocker? _blocker;
    /// <summary>The game's IsMouseButton0Down setter, found once by Patch for the input postfix.</summary>
    private static System.Reflection.MethodInfo? _setMouse0Down;
    private static readonly Dictionary<string, Texture2D> Pictures = new Dictionary<string, Texture2D>();
    private static GUIStyle? _boxStyle, _panelStyle, _tipStyle;

    /// <summary>
    /// Records the icon for this frame and returns the click on it in this GUI event, if any.
    /// </summary>
    public static Click Draw(string id, int order, string[] pixels, State state, string title, KeyCode key, string? hint)
    {
        if (!(AppDomain.CurrentDomain.GetData(HostKey) is GameObject host) || host == null)
        {
            host = new GameObject("PeldaDex IconBar") { hideFlags = HideFlags.HideAndDontSave };
            UnityEngine.Object.DontDestroyOnLoad(host);
            AppDomain.CurrentDomain.SetData(HostKey, host);
            host.AddComponent<IconBarHost>();
        }
        Table(IconsKey)[id] = new object?[] { order, pixels, (int)state, title, key.ToString(), hint, Time.frameCount };
        // The press is hit-tested here, against where the host last drew this icon, so the
        // caller's next Update sees it whichever OnGUI (this mod's or the host's) runs first.
        var current = Event.current;
        if (current == null || current.type != EventType.MouseDown || (current.button != 0 && current.button != 1)) return Click.None;
        if (!PointerOn(Table(RectsKey)[id])) return Click.None;
        return current.button == 0 ? Click.Left : Click.Right;
    }

    /// <summary>Draws the bar; only the registered host does.</summary>
    public static void HostGUI(GameObject host)
    {
        if (!ReferenceEquals(AppDomain.CurrentDomain.GetData(HostKey), host)) return;
        var icons = new List<DictionaryEntry>();
        foreach (DictionaryEntry entry in Table(IconsKey))
            if (entry.Value is object[] icon && Time.frameCount - (int)icon[FrameIndex] <= 2) icons.Add(entry);
        bool shown = SceneManager.GetActiveScene().buildIndex == WorldScene && icons.Count > 0;
        if (!shown)
        {
            _blocker?.Update(false, default);
            AppDomain.CurrentDomain.SetData(AreaKey, null);
            return;
        }
        icons.Sort((a, b) => ((int)((object[])a.Value)[OrderIndex]).CompareTo((int)((object[])b.Value)[OrderIndex]));

        Matrix4x4 saved = PanelStack.Begin(out float uiScale);
        try
        {
            if (_boxStyle == null) MakeStyles();
            var mouse = Input.mousePosition;
            var pointer = new Vector2(mouse.x, Screen.height - mouse.y) / uiScale;
            float width = Screen.width / uiScale;
            float top = PanelStack.VirtualHeight - Margin - Box;
            float right = width - Margin;
            string? tip = null;
            Rect tipUnder = default;
            foreach (var entry in icons)
            {
                var icon = (object[])entry.Value;
                var id = (string)entry.Key;
                var state = (State)(int)icon[StateIndex];
                var rect = new Rect(right - Box, top, Box, Box);
                right -= Box + Gap;
                // Where this icon is on the screen, for Draw's hit test.
                Table(RectsKey)[id] = new float[] { rect.x * uiScale, rect.y * uiScale, Box * uiScale, Box * uiScale, Time.frameCount };
                if (rect.Contains(pointer))
                {
                    tip = icon[TitleIndex] + " (" + icon[KeyIndex] + ")" + (icon[HintIndex] is string hint ? "\n" + hint : "");
                    tipUnder = rect;
                }
                GUI.Box(rect, GUIContent.none, state == State.Panel ? _panelStyle : _boxStyle);
                GUI.DrawTexture(new Rect(rect.x + (Box - Picture) / 2f, rect.y + (Box - Picture) / 2f, Picture, Picture),
                                PictureOf(id, (string[])icon[PixelsIndex], state));
            }
            if (tip != null)
            {
                float height = tip.Contains("\n") ? 44f : 26f;
                GUI.Label(new Rect(Mathf.Min(tipUnder.x, width - Margin - TipWidth), tipUnder.y - Gap - height, TipWidth, height), tip, _tipStyle);
            }
            // The bar's area in screen pixels, for the blocker and the input postfix.
            float left = right + Gap;
            var area = new Rect(left * uiScale, top * uiScale, (width - Margin - left) * uiScale, Box * uiScale);
            Blocker().Update(true, area);
            AppDomain.CurrentDomain.SetData(AreaKey, new float[] { area.x, area.y, area.width, area.height, Time.frameCount });
        }
        finally { PanelStack.End(saved); }
    }

    /// <summary>Forgets the host, so the next Draw makes a new one.</summary>
    public static void HostDestroyed()
    {
        AppDomain.CurrentDomain.SetData(HostKey, null);
        AppDomain.CurrentDomain.SetData(AreaKey, null);
        _blocker?.Destroy();
        _blocker = null;
    }

    /// <summary>
    /// Applies the bar's own input postfix. Where the game has no such method the bar goes on
    /// without it, so the caller's start is never stopped here.
    /// </summary>
    public static void Patch()
    {
        try
        {
            var update = AccessTools.Method(typeof(InputManager), "Update");
            _setMouse0Down = AccessTools.PropertySetter(typeof(InputManager), "IsMouseButton0Down");
            if (update == null || _setMouse0Down == null) return;
            new Harmony(HarmonyId).Patch(update, postfix: new HarmonyMethod(typeof(IconBar), nameof(AfterInput)));
        }
        catch (Exception) { }
    }

    /// <summary>Clears the game's click while the pointer is over the bar, as InputPatch does for a panel.</summary>
    private static void AfterInput(InputManager __instance)
    {
        if (PointerOn(AppDomain.CurrentDomain.GetData(AreaKey))) _setMouse0Down!.Invoke(__instance, new object[] { false });
    }

    /// <summary>Whether the pointer is in a stored screen rectangle (x, y, width, height, frame) drawn in the last two frames.</summary>
    private static bool PointerOn(object? stored) =>
        stored is float[] at && Time.frameCount - (int)at[4] <= 2 && ClickBlocker.MouseIn(new Rect(at[0], at[1], at[2], at[3]));

    private static ClickBlocker Blocker() { return _blocker ??= new ClickBlocker("PeldaDex IconBar ClickBlocker"); }

    /// <summary>The 16x16 picture: K outline, V body, W lining, v highlight; Off is greyed.</summary>
    private static Texture2D PictureOf(string id, string[] pixels, State state)
    {
        string key = id + "/" + (state == State.Off ? "off" : "on");
        if (Pictures.TryGetValue(key, out var picture) && picture != null) return picture;
        picture = new Texture2D(16, 16) { filterMode = FilterMode.Point, hideFlags = HideFlags.HideAndDontSave };
        for (int y = 0; y < 16; y++)
            for (int x = 0; x < 16; x++)
            {
                char c = y < pixels.Length && x < pixels[y].Length ? pixels[y][x] : '.';
                Color color = c switch
                {
                    'K' => new Color(0.1f, 0.1f, 0.12f),
                    'V' => new Color(0.36f, 0.6f, 0.92f),
                    'W' => new Color(0.95f, 0.95f, 0.95f),
                    'v' => new Color(0.62f, 0.8f, 1f),
                    _ => Color.clear,
                };
                if (state == State.Off && color.a > 0f)
                {
                    float grey = (color.r + color.g + color.b) / 3f;
                    color = new Color(grey, grey, grey, 0.5f);
                }
                // Texture rows count from the bottom; the strings are written top-down.
                picture.SetPixel(x, 15 - y, color);
            }
        picture.Apply();
        Pictures[key] = picture;
        return picture;
    }

    private static void MakeStyles()
    {
        _boxStyle = PanelStack.MakeStyle(TextAnchor.MiddleCenter);
        _panelStyle = PanelStack.MakeStyle(TextAnchor.MiddleCenter);
        var lit = new Texture2D(1, 1) { hideFlags = HideFlags.HideAndDontSave };
        lit.SetPixel(0, 0, new Color(0.3f, 0.42f, 0.62f, 0.95f));
        lit.Apply();
        _panelStyle.normal.background = lit;
        _tipStyle = PanelStack.MakeStyle(TextAnchor.MiddleLeft);
        _tipStyle.fontSize = 13;
        _tipStyle.padding = new RectOffset(8, 8, 4, 4);
        _tipStyle.normal.textColor = Color.white;
    }

    private static Hashtable Table(string key) { return PanelStack.Table(key); }
}
