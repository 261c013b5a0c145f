/*
 * Grows the customization screen's three-row style list to Slots.Total rows. Prepare runs before
 * the screen opens. It copies row three for each extra slot, rewires each copy's click to
 * ButtonSelectStyle with that copy's slot, appends the copies' texts and highlights to the
 * controller's private lists, and enlarges the panel. Past MostRows it also hands every row to
 * StyleListScroll. If copying fails, Prepare pads the lists with hidden objects instead. Opened
 * runs while the popup is open: it scrolls to the selected style and moves the panel back onto the
 * screen. FitNumber shrinks the style number while a two-digit style is selected.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OutfitSlots;

/// <summary>
/// Extends the outfit screen's style list with rows for the extra slots, copied from its third
/// row and rewired to select their own slot, and keeps the popup on screen. When the rows can't
/// be copied, hidden stand-ins keep the game's lists long enough for every slot.
/// </summary>
internal static class Dropdown
{
    /// <summary>
    /// These Harmony accessors return the same List objects the controller holds, so adding to them
    /// changes what the controller indexes.
    /// </summary>
    private static readonly AccessTools.FieldRef<CustomizationUIController, List<TextMeshProUGUI>> TextsField =
        AccessTools.FieldRefAccess<CustomizationUIController, List<TextMeshProUGUI>>("_styleTexts");
    private static readonly AccessTools.FieldRef<CustomizationUIController, List<GameObject>> BgsField =
        AccessTools.FieldRefAccess<CustomizationUIController, List<GameObject>>("_styleSelectedBgs");
    private static readonly AccessTools.FieldRef<CustomizationUIController, GameObject> PanelField =
        AccessTools.FieldRefAccess<CustomizationUIController, GameObject>("_styleDropdownPanel");
    /// <summary>
    /// This is a FieldInfo that may be null if the field is absent; FitNumber checks for that
    /// before use.
    /// </summary>
    private static readonly FieldInfo NumField = AccessTools.Field(typeof(CustomizationUIController), "_styleNumText");

    /// <summary>Name prefix of the copied rows.</summary>
    private const string RowPrefix = "OutfitSlots Row ";

    /// <summary>
    /// How many rows the style list shows at once; with more slots than this, it scrolls.
    /// </summary>
    public const int MostRows = 9;

    // The screen whose popup was last described in the log.
    private static CustomizationUIController? _described;


    /// <summary>Before the screen opens: the rows the full list offers, however many there are.</summary>
    public static void Prepare(CustomizationUIController screen)
    {
        var texts = TextsField(screen);
        var bgs = BgsField(screen);
        // If either list is missing, the screen is left untouched.
        if (texts is null || bgs is null) return;
        // Only shorter lists are extended, so a later call on a screen already grown adds nothing.
        if (texts.Count < Slots.Total || bgs.Count < Slots.Total)
        {
            var copied = false;
            // An exception while copying is logged and treated like a failed copy. AddStandIns
            // then adds only whatever entries are still missing.
            try { copied = AddRows(screen, texts, bgs); }
            catch (Exception e) { Plugin.Log.LogError(e); }
            if (!copied) AddStandIns(screen, texts, bgs);
        }
        foreach (var bg in bgs) if (bg != null) bg.SetActive(false);
        var data = Game.Data;
        if (data != null) Slots.EnsureNames(data.PlayerDataZip);
    }

    /// <summary>
    /// When the style popup is open: scrolls it to the selected style, keeps it on screen and,
    /// with debug logging on, describes its hierarchy once per screen.
    /// </summary>
    public static void Opened(CustomizationUIController screen)
    {
        var panelObject = PanelField(screen);
        // Returns unless the panel exists, is active in the hierarchy and has a RectTransform; the
        // pattern also binds panel.
        if (panelObject == null || !panelObject.activeInHierarchy
            || panelObject.transform is not RectTransform panel) return;

        // Without a StyleListScroll component on the panel, nothing is scrolled.
        var popup = panelObject.GetComponent<StyleListScroll>();
        var data = Game.Data;
        if (popup != null && data != null && data.PlayerDataZip != null)
            popup.Show(data.PlayerDataZip.SelectedStyleIndex);

        // Forces layout so the corners KeepOnScreen reads reflect rows shown or resized this
        // frame.
        Canvas.ForceUpdateCanvases();
        KeepOnScreen(panel);

        // ReferenceEquals compares the stored screen without Unity's null override. The hierarchy
        // is therefore logged once per controller instance, and again only when a different
        // controller opens.
        if (Plugin.Settings.DebugLog.Value && !ReferenceEquals(_described, screen))
        {
            _described = screen;
            Plugin.Log.LogInfo("The outfit screen's style list:\n" + Describe(panelObject.transform));
        }
    }

    /// <summary>
    /// Shrinks the screen's style number while a two-digit style is selected, relative to the
    /// size the text first had.
    /// </summary>
    public static void FitNumber(CustomizationUIController screen)
    {
        // This only matters when some style number reaches two digits, i.e. ten or more slots. The
        // is-not pattern plus the == null test also rejects a destroyed text object.
        if (Slots.Total < 10 || NumField == null
            || NumField.GetValue(screen) is not TextMeshProUGUI number || number == null) return;
        var data = Game.Data;
        if (data == null || data.PlayerDataZip == null) return;
        // The first size seen for this text object is stored and reused, so repeated calls scale
        // from it rather than from an already shrunk size. For example, a 40-point number becomes
        // 32 for style 10 and up, and returns to 40 below that.
        if (!NumberSizes.TryGetValue(number, out var size))
        {
            size = new StrongBox<float>(number.fontSize);
            NumberSizes.Add(number, size);
        }
        // Index 9 is the tenth style, the first shown with two digits.
        number.fontSize = data.PlayerDataZip.SelectedStyleIndex >= 9 ? size.Value * TwoDigitScale : size.Value;
    }

    /// <summary>
    /// Moves the popup up or down so it stays inside the screen, with a small margin. One taller
    /// than the screen is aligned to the top; what fits is left as placed.
    /// </summary>
    private static void KeepOnScreen(RectTransform rect)
    {
        var canvas = rect.GetComponentInParent<Canvas>();
        if (canvas == null) return;
        // Points are mapped through the root canvas. An overlay canvas uses a null camera, as
        // RectTransformUtility expects for that mode.
        canvas = canvas.rootCanvas;
        var camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;

        var corners = new Vector3[4];
        rect.GetWorldCorners(corners);
        // The lowest and highest screen y of the four corners give the popup's vertical extent in
        // pixels, whatever scaling lies between.
        var low = float.MaxValue;
        var high = float.MinValue;
        foreach (var corner in corners)
        {
            var y = RectTransformUtility.WorldToScreenPoint(camera, corner).y;
            low = Mathf.Min(low, y);
            high = Mathf.Max(high, y);
        }

        var move = 0f;
        // Take an 8-pixel margin on a 1080 screen. A popup spanning y 1000 to 1100 is 100 tall and
        // not below 8, but 1100 > 1072, so move = 1072 - 1100 = -28. A popup over 1064 tall gets
        // its top at 1072 and runs past the bottom.
        if (high - low > Screen.height - 2f * Margin) move = Screen.height - Margin - high; // Taller than the screen at all: the roof.
        else if (low < Margin) move = Margin - low;                       // Off the floor: the floor.
        else if (high > Screen.height - Margin) move = Screen.height - Margin - high;     // Off the roof: the roof.
        // Shifts under half a pixel are ignored. Without a RectTransform parent, there is no plane
        // to convert the shifted point back into.
        if (Mathf.Abs(move) < .5f || rect.parent is not RectTransform parent) return;

        // The shifted screen point is turned back into a world position in the parent's plane.
        var pivot = RectTransformUtility.WorldToScreenPoint(camera, rect.position);
        // Shifting the pivot's screen point by move translates every corner by the same vertical
        // amount. If the conversion fails, the popup stays where it was.
        if (RectTransformUtility.ScreenPointToWorldPointInRectangle(parent, pivot + new Vector2(0f, move), camera, out var world))
            rect.position = world;
    }

    /// <summary>
    /// Pixels kept clear at the top and bottom of the screen.
    /// </summary>
    private const float Margin = 8f;

    /// <summary>
    /// Hidden stand-in texts and highlights, so the game's lists have an entry for every slot
    /// when no rows could be copied.
    /// </summary>
    private static void AddStandIns(
        CustomizationUIController screen, List<TextMeshProUGUI> texts, List<GameObject> bgs)
    {
        var holder = new GameObject("OutfitSlots Hidden Rows");
        holder.SetActive(false);
        holder.transform.SetParent(screen.transform, false);
        // Names continue the list's 1-based numbering. With 3 texts and 12 slots, these are Name 4
        // through Name 12.
        while (texts.Count < Slots.Total)
        {
            var obj = new GameObject("Name " + (texts.Count + 1));
            obj.transform.SetParent(holder.transform, false);
            texts.Add(obj.AddComponent<TextMeshProUGUI>());
        }
        while (bgs.Count < Slots.Total)
        {
            var obj = new GameObject("Highlight " + (bgs.Count + 1));
            obj.transform.SetParent(holder.transform, false);
            bgs.Add(obj);
        }
    }

    /// <summary>
    /// Rows 4..Total, copied from row three, with their parts found by their path below the row.
    /// Returns false, leaving the lists as they were, where that cannot be done.
    /// </summary>
    private static bool AddRows(
        CustomizationUIController screen, List<TextMeshProUGUI> texts, List<GameObject> bgs)
    {
        // Copying needs exactly the game's three rows, with all three texts and the highlights of
        // rows two and three present. Row one's highlight matters only for scrolling.
        if (texts.Count != Slots.GameSlots || bgs.Count != Slots.GameSlots || texts[0] == null || texts[1] == null || texts[2] == null || bgs[1] == null || bgs[2] == null)
        {
            Plugin.Log.LogWarning(
                $"The outfit screen's style list has {texts.Count} rows, not the 3 this mod expects, " +
                $"so slots {Slots.Range} are only in the quick-swap window.");
            return false;
        }
        // Row three is found from its text and highlight; row two's text marks where the search
        // would climb into the list itself.
        var row = FindRow(texts[2].transform, bgs[2].transform, texts[1].transform);
        if (row == null || row.parent == null)
        {
            Plugin.Log.LogWarning($"Couldn't find row 3 of the outfit screen's style list, " +
                $"so slots {Slots.Range} are only in the quick-swap window.");
            return false;
        }
        var parent = row.parent;
        var rowAbove = FindRow(texts[1].transform, bgs[1].transform, texts[0].transform);
        var firstRow = bgs[0] != null ? FindRow(texts[0].transform, bgs[0].transform, texts[1].transform) : null;
        // Instantiate keeps child names, so these paths relative to row three find the matching
        // text and highlight in every copy.
        var textsPath = PathBelow(row, texts[2].transform);
        var bgPath = PathBelow(row, bgs[2].transform);
        // With a LayoutGroup on the list, sibling order decides placement; without one, each copy
        // is positioned by hand from step.
        var lineup = parent.GetComponent<LayoutGroup>() != null;
        var rowRect = row as RectTransform;
        var step = RowStep(rowRect, rowAbove as RectTransform, parent);

        // More rows than the list shows means it scrolls, which needs a layout group and all three
        // of the game's rows under the same parent.
        var scrolling = Slots.Total > MostRows;
        if (scrolling && (!lineup || rowAbove == null || firstRow == null
                || rowAbove.parent != parent || firstRow.parent != parent))
        {
            Plugin.Log.LogWarning("The outfit screen's style list isn't built the way this mod expects, so it can't " +
                $"scroll and slots {Slots.Range} are only in the quick-swap window.");
            return false;
        }

        // Copies of row three, rewired to select their own slot.
        var newTexts = new List<TextMeshProUGUI>();
        var newBgs = new List<GameObject>();
        var newRows = new List<GameObject>();
        for (var slot = Slots.GameSlots; slot < Slots.Total; slot++)
        {
            // Passing false keeps the row's local position, rotation and scale under the same
            // parent.
            var clone = UnityEngine.Object.Instantiate(row.gameObject, parent, false);
            newRows.Add(clone);
            clone.name = RowPrefix + (slot + 1);
            // Slot 3 (row four) goes right after row three at sibling index +1, slot 4 at +2, and
            // so on. Inserting after row three never shifts row three's own index.
            clone.transform.SetSiblingIndex(row.GetSiblingIndex() + (slot - 2));
            // Placed by hand only where no layout group lays the list out.
            if (!lineup && rowRect != null && clone.transform is RectTransform cloneRect)
                cloneRect.anchoredPosition = rowRect.anchoredPosition + step * (slot - 2);
            var bg = Find(clone.transform, bgPath);
            var nameText = Find(clone.transform, textsPath)?.GetComponent<TextMeshProUGUI>();
            // If any copy can't be completed, every copy made so far is destroyed, this one
            // included. The game's lists have not been touched yet.
            if (nameText == null || bg == null || !Rewire(clone, screen, slot))
            {
                foreach (var made in newRows) UnityEngine.Object.Destroy(made);
                Plugin.Log.LogWarning("Couldn't set up the copied rows in the outfit screen's style list, " +
                    $"so slots {Slots.Range} are only in the quick-swap window.");
                return false;
            }
            SetNumber(clone, nameText, slot + 1);
            // Copies inherit row three's highlight state, so each one is turned off.
            bg.gameObject.SetActive(false);

            newTexts.Add(nameText);
            newBgs.Add(bg.gameObject);
        }

        // Only now, with every copy built and wired, do they join the game's lists.
        texts.AddRange(newTexts);
        bgs.AddRange(newBgs);

        // The added height is one step per visible row beyond the game's three. With 12 slots and
        // a 40-pixel step, shown is 9 and the list grows by 40 × 6 = 240.
        var shown = Mathf.Min(Slots.Total, MostRows);
        var amount = Mathf.Abs(step.y) * (shown - Slots.GameSlots);
        var panelObject = PanelField(screen);
        var growth = Grow(panelObject, parent, amount);

        if (scrolling)
        {
            // The game's three rows and every copy are handed to StyleListScroll, which shows
            // `shown` of them at a time.
            var parts = new List<GameObject> { firstRow!.gameObject, rowAbove!.gameObject, row.gameObject };
            parts.AddRange(newRows);
            // Falls back to the list object when the panel field is unset.
            StyleListScroll.Add(panelObject != null ? panelObject : parent.gameObject,
                parent as RectTransform, parts, shown);
        }
        Plugin.Log.LogInfo($"Added rows {Slots.Range} to the outfit screen's style list " +
            $"(copied '{row.name}' in '{parent.name}', " +
            $"{(lineup ? "laid out by the game" : "placed by the mod")}, " +
            $"{growth}{(scrolling ? $", {shown} rows at a time" : "")}).");
        return true;
    }

    /// <summary>
    /// The nearest ancestor of the text that also holds the highlight and something clickable;
    /// null once the search reaches an ancestor holding the other row's text, as that is the
    /// list, not a row.
    /// </summary>
    private static Transform? FindRow(Transform text, Transform bg, Transform otherRowText)
    {
        for (var t = text; t != null; t = t.parent)
        {
            // Once an ancestor also contains another row's text, the search has passed the row
            // boundary, so no row is returned.
            if (otherRowText != null && otherRowText.IsChildOf(t)) return null;
            // IsChildOf is true for the transform itself, so the highlight is excluded explicitly
            // from being taken as the row.
            if (!bg.IsChildOf(t) || t == bg) continue;
            // Inactive children count too, so a row whose button is currently hidden is still
            // found.
            if (t.GetComponentInChildren<Button>(true) != null || t.GetComponentInChildren<EventTrigger>(true) != null)
                return t;
        }
        return null;
    }

    /// <summary>
    /// How far a row below another sits, measured from the two rows - or, where that gives
    /// nothing, the row's own height and the parent's spacing.
    /// </summary>
    private static Vector2 RowStep(RectTransform? row, RectTransform? rowAbove, Transform parent)
    {
        if (row != null && rowAbove != null && rowAbove.parent == parent)
        {
            var delta = row.anchoredPosition - rowAbove.anchoredPosition;
            // A squared difference of one or less counts as no measurement, and the fallback below
            // is used.
            if (delta.sqrMagnitude > 1f) return delta;
        }
        var height = row != null ? row.rect.height : 40f;
        var vertical = parent.GetComponent<VerticalLayoutGroup>();
        // For a 40-tall row under a VerticalLayoutGroup with 10 spacing, the step is (0, -50):
        // downward, since y grows upward. A height of 40 is assumed when row three has no
        // RectTransform.
        return new Vector2(0f, -(height + (vertical != null ? vertical.spacing : 0f)));
    }

    /// <summary>
    /// Replaces the copy's listeners that call ButtonSelectStyle with ones selecting this slot;
    /// where none do, the first button gets one. False when there is nothing to wire.
    /// </summary>
    private static bool Rewire(GameObject clone, CustomizationUIController screen, int slot)
    {
        var wired = false;
        // Only persistent listeners are inspected. Replacing the whole event also drops every
        // other listener on that button, including the copied call for slot three.
        var buttons = clone.GetComponentsInChildren<Button>(true);
        foreach (var button in buttons)
        {
            if (!CallsSelectStyle(button.onClick)) continue;
            button.onClick = new Button.ButtonClickedEvent();
            // slot is this call's parameter, so each copy's lambda keeps its own zero-based index.
            button.onClick.AddListener(() => screen.ButtonSelectStyle(slot));
            wired = true;
        }
        foreach (var trigger in clone.GetComponentsInChildren<EventTrigger>(true))
            foreach (var entry in trigger.triggers)
            {
                if (!CallsSelectStyle(entry.callback)) continue;
                entry.callback = new EventTrigger.TriggerEvent();
                entry.callback.AddListener(_ => screen.ButtonSelectStyle(slot));
                wired = true;
            }
        // When nothing calls ButtonSelectStyle, the first button in hierarchy order is made to
        // select the slot.
        if (!wired && buttons.Length > 0)
        {
            buttons[0].onClick = new Button.ButtonClickedEvent();
            buttons[0].onClick.AddListener(() => screen.ButtonSelectStyle(slot));
            wired = true;
        }
        // This is false only when the copy has no button and no trigger calling ButtonSelectStyle.
        return wired;
    }

    private static bool CallsSelectStyle(UnityEventBase clicked)
    {
        // Listeners are matched by method name alone; listeners added from code are not counted by
        // GetPersistentEventCount.
        for (var i = 0; i < clicked.GetPersistentEventCount(); i++)
            if (clicked.GetPersistentMethodName(i) == "ButtonSelectStyle") return true;
        return false;
    }

    /// <summary>
    /// Replaces the copied row number 3 with the slot's number, in every text of the copy but its
    /// name. At ten or more the number is made smaller and moved a little to the left.
    /// </summary>
    private static void SetNumber(GameObject clone, TextMeshProUGUI nameText, int number)
    {
        foreach (var text in clone.GetComponentsInChildren<TextMeshProUGUI>(true))
        {
            if (text == nameText) continue;
            // After trimming, this accepts texts like "3", "3." or "3 -"; any other text, such as
            // a label, is left alone.
            if ((text.text ?? "").Trim().TrimEnd('-', '.', ' ') != "3") continue;
            // Replace swaps every 3 in the raw text, so punctuation around it survives: "3."
            // becomes "12." for number 12.
            text.text = text.text.Replace("3", number.ToString());
            if (number < 10) continue;
            // A 30-point number becomes 24 and moves 6 units to the left.
            text.fontSize *= TwoDigitScale;
            text.rectTransform.anchoredPosition += new Vector2(-TwoDigitShift, 0f);
        }
    }

    /// <summary>
    /// How much smaller and how far to the left a two-digit number is drawn; the screen's style
    /// number keeps its original size per text object, so it is never shrunk twice.
    /// </summary>
    private const float TwoDigitScale = .8f;
    private const float TwoDigitShift = 6f;
    /// <summary>
    /// Sizes are keyed weakly by text object, so an entry goes away with its text and is recorded
    /// only once per object.
    /// </summary>
    private static readonly ConditionalWeakTable<TextMeshProUGUI, StrongBox<float>> NumberSizes = new();

    /// <summary>
    /// Grows the popup's panel and the list by the height the rows need, each where no
    /// ContentSizeFitter sizes it and the list isn't stretched with the panel. Returns what was
    /// done, for the log.
    /// </summary>
    private static string Grow(GameObject panelObject, Transform list, float amount)
    {
        var panel = panelObject != null ? panelObject.transform as RectTransform : null;
        var content = list as RectTransform;
        // Under one unit of extra height nothing is resized. This covers three or fewer visible
        // rows, where the amount is zero or negative.
        if (amount < 1f) return "not resized";

        var grown = new List<string>();
        // A ContentSizeFitter would overwrite a manual height, so such a panel is left to size
        // itself.
        if (panel != null && panel.GetComponent<ContentSizeFitter>() == null)
        {
            var before = panel.rect.height;
            panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, before + amount);
            grown.Add($"'{panel.name}' {before:0} to {panel.rect.height:0} tall");
        }
        // A list anchored to stretch vertically inside the panel already grows with it; growing it
        // as well would add the amount twice.
        var contentStretched = panel != null && content != null && content.IsChildOf(panel)
                               && !Mathf.Approximately(content.anchorMin.y, content.anchorMax.y);
        if (content != null && content != panel && !contentStretched && content.GetComponent<ContentSizeFitter>() == null)
        {
            var before = content.rect.height;
            content.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, before + amount);
            grown.Add($"'{content.name}' {before:0} to {content.rect.height:0} tall");
        }
        // The list is marked for rebuild so its layout group places the new rows on the next
        // layout pass.
        if (content != null) LayoutRebuilder.MarkLayoutForRebuild(content);
        // The result reads, for example, "'Panel' 300 to 540 tall", or "sizes itself" when neither
        // object was resized.
        return grown.Count > 0 ? string.Join(", ", grown) : "sizes itself";
    }

    /// <summary>
    /// The path of names from below the root down to the child, joined with '/'.
    /// </summary>
    private static string PathBelow(Transform root, Transform child)
    {
        var parts = new List<string>();
        // The walk goes up from the child, so names are collected bottom-up and then reversed. A
        // child equal to the root gives an empty path; a root that is not an ancestor lets the
        // walk run to the top of the hierarchy.
        for (var t = child; t != null && t != root; t = t.parent) parts.Add(t.name);
        parts.Reverse();
        return string.Join("/", parts);
    }

    /// <summary>
    /// A path from the row's own root; the empty path is the row itself.
    /// </summary>
    private static Transform? Find(Transform root, string path) =>
        path.Length == 0 ? root : root.Find(path);

    /// <summary>
    /// The hierarchy below the root, one object a line with its size, position and components.
    /// </summary>
    private static string Describe(Transform root)
    {
        var text = new StringBuilder();
        Describe(root, 0, text);
        return text.ToString();
    }

    private static void Describe(Transform t, int depth, StringBuilder text)
    {
        // Each depth level indents the line by two spaces, and inactive objects are marked
        // "(off)".
        text.Append(' ', depth * 2).Append(t.name);
        if (!t.gameObject.activeSelf) text.Append(" (off)");
        if (t is RectTransform rect) text.Append($" {rect.rect.width:0}x{rect.rect.height:0} at {rect.anchoredPosition}");
        foreach (var c in t.GetComponents<Component>())
            if (c != null && c is not Transform) text.Append(" [").Append(c.GetType().Name).Append(']');
        text.Append('\n');
        foreach (Transform child in t) Describe(child, depth + 1, text);
    }
}
