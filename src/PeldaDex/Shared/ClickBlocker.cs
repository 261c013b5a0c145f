/*
 * Builds a hidden overlay canvas holding one transparent Image. Each frame it moves and sizes that
 * Image over an IMGUI button's screen rectangle, and turns the canvas on only while the button is
 * shown. Construct it once, call Update every frame with the button's IMGUI rectangle, and call
 * Destroy when done. MouseIn converts the pointer into the same top-left space for hit tests.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PeldaDex.Shared;

/// <summary>
/// An invisible raycast target on a top-most overlay canvas, placed over a button drawn with IMGUI,
/// so the game's UI-aware input treats the pointer as being over UI while it is on the button.
/// </summary>
internal sealed class ClickBlocker
{
    private readonly GameObject? _root;
    private readonly RectTransform? _area;


    public ClickBlocker(string name)
    {
        _root = new GameObject(name);
        Object.DontDestroyOnLoad(_root);
        var canvas = _root.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // short.MaxValue is the highest sorting order a canvas accepts, so the area sits above
        // other overlay canvases.
        canvas.sortingOrder = short.MaxValue;
        _root.AddComponent<GraphicRaycaster>();
        var area = new GameObject("Area", typeof(RectTransform), typeof(CanvasRenderer), typeof(Image));
        area.transform.SetParent(_root.transform, false);
        area.GetComponent<Image>().color = Color.clear;
        _area = (RectTransform)area.transform;
        // Bottom-left anchors and pivot make anchoredPosition an offset from the canvas's
        // bottom-left corner, which Update relies on.
        _area.anchorMin = Vector2.zero;
        _area.anchorMax = Vector2.zero;
        _area.pivot = Vector2.zero;
        _root.SetActive(false);
    }

    /// <summary>Follows the button, and stays out of the way otherwise.</summary>
    public void Update(bool shown, Rect screenRect)
    {
        if (_root == null) return;
        if (shown)
        {
            // IMGUI's y grows downward, so the bottom edge is flipped. A 20-tall rect at y 100 on
            // a 1080 screen lands at 1080 - 120 = 960.
            _area!.anchoredPosition = new Vector2(screenRect.x, Screen.height - screenRect.yMax);
            _area.sizeDelta = screenRect.size;
        }
        // SetActive is called only when the state actually changes.
        if (_root.activeSelf != shown) _root.SetActive(shown);
    }

    public void Destroy() { if (_root != null) Object.Destroy(_root); }


    /// <summary>
    /// Whether the pointer is inside the rectangle, given in the top-left-origin space IMGUI
    /// rectangles are drawn in.
    /// </summary>
    public static bool MouseIn(Rect screenRect)
    {
        var m = Input.mousePosition;
        return screenRect.Contains(new Vector2(m.x, Screen.height - m.y));
    }
}
