/*
 * Places the panels of PeldaDex mods in a virtual screen 1080 pixels high. Begin scales GUI.matrix
 * by Screen.height / 1080 and returns the matrix it replaced, for End to put back. Place stacks the
 * panels drawn in the last two frames upward from the icon bar at the right edge, in ascending
 * order. The stack lives on the AppDomain, like ShellLink's table, so every mod's copy of this file
 * sees the same one. Hidden is true while the cursor is locked to steer the camera.
 */
using System;
using System.Collections;
using UnityEngine;

namespace PeldaDex.Shared;

/// <summary>
/// Where PeldaDex panels go on the screen, and how they look.
/// </summary>
internal static class PanelStack
{
    public const string PanelsKey = "PeldaDex.PanelStack.Panels";
    /// <summary>Panel positions are in a screen this many pixels high, whatever the real one is.</summary>
    public const float VirtualHeight = 1080f;
    /// <summary>Space kept at the right edge, between panels, and above the icon bar.</summary>
    private const float Margin = 10f;
    /// <summary>The height the icon bar takes at the bottom of the virtual screen.</summary>
    public const float BarHeight = 56f;

    /// <summary>No panel can be clicked while the mouse is steering the camera.</summary>
    public static bool Hidden => Cursor.lockState == CursorLockMode.Locked;

    /// <summary>Scales the GUI to the virtual screen; returns the matrix to give End.</summary>
    public static Matrix4x4 Begin(out float uiScale)
    {
        uiScale = Screen.height / VirtualHeight;
        Matrix4x4 saved = GUI.matrix;
        GUI.matrix = Matrix4x4.Scale(new Vector3(uiScale, uiScale, 1f));
        return saved;
    }

    public static void End(Matrix4x4 saved) { GUI.matrix = saved; }

    /// <summary>
    /// The panel's rectangle in the virtual screen: at the right edge, above the icon bar and above
    /// every panel of a lower order placed in the last two frames.
    /// </summary>
    public static Rect Place(string id, int order, Vector2 size)
    {
        var table = Table(PanelsKey);
        // Only plain values are stored: order, height and the frame it was placed on.
        table[id] = new object[] { order, size.y, Time.frameCount };
        float bottom = VirtualHeight - BarHeight - Margin;
        foreach (DictionaryEntry entry in table)
        {
            if ((string)entry.Key == id || entry.Value is not object[] other) continue;
            int otherOrder = (int)other[0];
            bool below = otherOrder < order || (otherOrder == order && string.CompareOrdinal((string)entry.Key, id) < 0);
            if (below && Time.frameCount - (int)other[2] <= 2) bottom -= (float)other[1] + Margin;
        }
        float width = Screen.width * VirtualHeight / Screen.height;
        return new Rect(width - Margin - size.x, bottom - size.y, size.x, size.y);
    }

    /// <summary>The panels' box: a dark, mostly opaque background.</summary>
    public static GUIStyle MakeStyle(TextAnchor anchor)
    {
        var background = new Texture2D(1, 1) { hideFlags = HideFlags.HideAndDontSave };
        background.SetPixel(0, 0, new Color(0.08f, 0.08f, 0.1f, 0.92f));
        background.Apply();
        var style = new GUIStyle(GUI.skin.box) { alignment = anchor, padding = new RectOffset(10, 10, 10, 10) };
        style.normal.background = background;
        return style;
    }

    /// <summary>A table kept on the AppDomain under the key, made by whichever mod asks first.</summary>
    public static Hashtable Table(string key)
    {
        var table = AppDomain.CurrentDomain.GetData(key) as Hashtable;
        if (table == null)
        {
            table = new Hashtable();
            AppDomain.CurrentDomain.SetData(key, table);
        }
        return table;
    }
}
