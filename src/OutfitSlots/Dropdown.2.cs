using System;
using System.Collections.Generic;
using System.Text;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace OutfitSlots
{
    /// <summary>
    ///     The avatar screen's style list only has rows for the game's three slots. Rows for
    ///     slots 4-9 are added by copying row 3, and the list's background is grown to fit them.
    /// </summary>
    internal static class Dropdown
    {
        // Name given to each added row, followed by its slot number.
        private const string RowPrefix = "OutfitSlots Row ";

        /// <summary>
        /// These fields are reached by name, so the names have to match the game's private fields.
        /// </summary>
        private static readonly AccessTools.FieldRef<CustomizationUIController, List<TextMeshProUGUI>> TextsField =
            AccessTools.FieldRefAccess<CustomizationUIController, List<TextMeshProUGUI>>("_styleTexts");

        private static readonly AccessTools.FieldRef<CustomizationUIController, List<GameObject>> BgsField =
            AccessTools.FieldRefAccess<CustomizationUIController, List<GameObject>>("_styleSelectedBgs");

        private static readonly AccessTools.FieldRef<CustomizationUIController, GameObject> PanelField =
            AccessTools.FieldRefAccess<CustomizationUIController, GameObject>("_styleDropdownPanel");

        // The screen whose style list was last written to the log, so it isn't logged on every open.
        private static CustomizationUIController _described;

        /// <summary>Run when the avatar scene loads: adds rows 4-9 and hides the highlight.</summary>
        public static void Prepare(CustomizationUIController screen)
        {
            List<TextMeshProUGUI> texts = TextsField(screen);
            List<GameObject> bgs = BgsField(screen);
            if (texts == null || bgs == null)
                return;

            // Rows 4-9 are made by copying row 3, which keeps its position, size, font and button
            // wiring instead of this mod recreating the game's layout.
            if (texts.Count < Slots.Count || bgs.Count < Slots.Count)
            {
                bool added = false;
                try { added = AddRows(screen, texts, bgs); }
                catch (Exception e) { Plugin.Log.LogError(e); }

                // Stand-ins keep both lists nine long when the rows couldn't be added.
                if (!added)
                    AddStandIns(screen, texts, bgs);
            }

            // The row highlights are all hidden.
            foreach (GameObject bg in bgs)
                if (bg != null) bg.SetActive(false);

            // Game.Data is null until the game's data manager exists, and the names are only
            // ensured when it does.
            DataManager data = Game.Data;
            if (data != null)
                Slots.EnsureNames(data.PlayerDataZip);
        }

        /// <summary>Run every time the dropdown is opened.</summary>
        public static void Opened(CustomizationUIController screen)
        {
            GameObject panelObject = PanelField(screen);
            // Nothing is done while the panel is hidden or isn't a RectTransform.
            if (panelObject == null || !panelObject.activeInHierarchy || !(panelObject.transform is RectTransform panel))
                return;

            // The panel's size is only right once the layout has been worked out, and the panel
            // is then moved back on screen if it reaches past an edge.
            Canvas.ForceUpdateCanvases();
            KeepOnScreen(panel);

            // Logged once per screen object, so a newly loaded screen is described again.
            if (Plugin.Settings.DebugLog.Value && _described != screen)
            {
                _described = screen;
                Plugin.Log.LogInfo("The outfit screen's style list:\n" + Describe(panelObject.transform));
            }
        }

        /// <summary>
        ///     Adds rows for slots 4-9 by copying the game's row 3. Each copy is rewired to call
        ///     ButtonSelectStyle with its own slot, numbered, and placed below the last row unless
        ///     a layout group places it. If any copy can't be set up, all copies are removed.
        /// </summary>
        private static bool AddRows(CustomizationUIController screen, List<TextMeshProUGUI> texts, List<GameObject> bgs)
        {
            // Exactly three rows are required, so a list that is already longer is left alone.
            // bgs[0] is never used, so it isn't checked.
            if (texts.Count != 3 || bgs.Count != 3 || texts[0] == null || texts[1] == null || texts[2] == null ||
                bgs[1] == null || bgs[2] == null)
            {
                Plugin.Log.LogWarning($"The outfit screen's style list has {texts.Count} rows, not the 3 this mod expects, " +
                                      "so slots 4-9 are only in the quick-swap window.");
                return false;
            }

            // Climbing from row 3's text stops at any ancestor that also holds row 2's text, which
            // keeps the shared list from being taken as the row.
            Transform row = FindRow(texts[2].transform, bgs[2].transform, texts[1].transform);
            if (row == null || row.parent == null)
            {
                Plugin.Log.LogWarning("Couldn't find row 3 of the outfit screen's style list, so slots 4-9 are only in the quick-swap window.");
                return false;
            }

            Transform holder = row.parent;
            // This may be null, and RowStep then falls back to the row's height.
            Transform upper = FindRow(texts[1].transform, bgs[1].transform, texts[0].transform);

            // Found before any clone exists, so each copy's text and highlight are looked up by
            // the same path as in row 3.
            string textPath = PathBelow(row, texts[2].transform);
            string bgPath = PathBelow(row, bgs[2].transform);
            // With a layout group, positions are left to it and only the sibling order matters.
            bool laidOutByGame = holder.GetComponent<LayoutGroup>() != null;
            RectTransform row3 = row as RectTransform;
            Vector2 step = RowStep(row3, upper as RectTransform, holder);

            List<TextMeshProUGUI> newTexts = new List<TextMeshProUGUI>();
            List<GameObject> newBgs = new List<GameObject>();
            List<GameObject> clones = new List<GameObject>();
            for (int extra = Slots.VanillaCount; extra < Slots.Count; extra++)
            {
                GameObject clone = UnityEngine.Object.Instantiate(row.gameObject, holder, false);
                clones.Add(clone);
                clone.name = RowPrefix + (extra + 1);

                // A row right after the one it was copied from, so the copies stay together.
                clone.transform.SetSiblingIndex(row.GetSiblingIndex() + (extra - 2));

                // Without a layout group, each copy is placed one row step further down.
                if (!laidOutByGame && row3 != null && clone.transform is RectTransform cloneRect)
                    cloneRect.anchoredPosition = row3.anchoredPosition + step * (extra - 2);

                Transform cloneBg = Find(clone.transform, bgPath);
                TextMeshProUGUI cloneText = Find(clone.transform, textPath)?.GetComponent<TextMeshProUGUI>();
                // Rewire only runs once both the text and the highlight were found.
                if (cloneText == null || cloneBg == null || !Rewire(clone, screen, extra))
                {
                    // Every copy made so far is removed, so no half set up row is left in the list.
                    foreach (GameObject made in clones)
                        UnityEngine.Object.Destroy(made);
                    Plugin.Log.LogWarning("Couldn't set up the copied rows in the outfit screen's style list, so slots 4-9 are only in the quick-swap window.");
                    return false;
                }

                // SetNumber takes the one-based slot number, 4-9.
                SetNumber(clone, cloneText, extra + 1);

                // The copy's highlight starts hidden.
                cloneBg.gameObject.SetActive(false);

                newTexts.Add(cloneText);
                newBgs.Add(cloneBg.gameObject);
            }

            // The game's lists are only extended once every copy is set up.
            texts.AddRange(newTexts);
            // Index i of both lists now belongs to zero-based slot i, the same number passed to
            // ButtonSelectStyle.
            bgs.AddRange(newBgs);

            // The background grows by the height of the added rows.
            float growth = Mathf.Abs(step.y) * (Slots.Count - Slots.VanillaCount);
            // With a step of -40, the six rows add 240. A zero step adds nothing, as Grow skips
            // amounts under 1.
            string how = Grow(PanelField(screen), holder, growth);
            Plugin.Log.LogInfo("Added rows 4-9 to the outfit screen's style list " +
                               $"(copied '{row.name}' in '{holder.name}', {(laidOutByGame ? "laid out by the game" : "placed by the mod")}, {how}).");
            return true;
        }

        /// <summary>
        ///     The ancestor of <paramref name="text"/> that is the whole row. Climbing stops where
        ///     the other row's text is, so a row never takes in another outfit's row.
        /// </summary>
        private static Transform FindRow(Transform text, Transform bg, Transform otherRowText)
        {
            for (Transform t = text; t != null; t = t.parent)
            {
                // Reaching an ancestor that holds the other row means the climb has left this row
                // without finding it.
                if (otherRowText != null && otherRowText.IsChildOf(t)) return null;

                // The row is the first ancestor that holds the highlight as well as a Button or
                // an EventTrigger.
                if (bg.IsChildOf(t) && t != (Transform)bg &&
                    (t.GetComponentInChildren<Button>(true) != null || t.GetComponentInChildren<EventTrigger>(true) != null))
                {
                    // The highlight itself is never taken as the row. The searches include
                    // inactive children.
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        ///     How far apart two rows are, taken from the game's own layout. Without a usable row
        ///     above, it is the row's height plus the layout group's spacing.
        /// </summary>
        private static Vector2 RowStep(RectTransform row, RectTransform rowAbove, Transform parent)
        {
            // Both rows must share the parent, or their anchored positions can't be compared.
            if (row != null && rowAbove != null && rowAbove.parent == parent)
            {
                Vector2 step = row.anchoredPosition - rowAbove.anchoredPosition;
                // Steps under one unit are ignored, as when both rows sit at the same spot under a
                // layout group.
                if (step.sqrMagnitude > 1) return step;
            }

            // Without a RectTransform, a row 40 high is assumed. The step points down: a height of
            // 40 with spacing 5 gives (0, -45).
            float height = row != null ? row.rect.height : 40;
            VerticalLayoutGroup group = parent.GetComponent<VerticalLayoutGroup>();
            return new Vector2(0, -(height + (group != null ? group.spacing : 0)));
        }

        /// <summary>
        ///     Makes the copied row select slot <paramref name="slot"/>. Every Button and every
        ///     EventTrigger entry that called ButtonSelectStyle gets a fresh listener calling it
        ///     with this slot. If none did, the first Button is used.
        /// </summary>
        private static bool Rewire(GameObject clone, CustomizationUIController screen, int slot)
        {
            bool changed = false;

            Button[] buttons = clone.GetComponentsInChildren<Button>(true);
            foreach (Button button in buttons)
            {
                // Only listeners set up in the editor are counted, since CallsSelectStyle doesn't
                // see ones added from code.
                if (!CallsSelectStyle(button.onClick))
                    continue;

                // Rebuilt from nothing rather than written into, so the method behind the
                // selection is the only thing the new clone's button can do.
                button.onClick = new Button.ButtonClickedEvent();
                // Keeping the copied call would select row 3's slot on every click as well. slot
                // is a parameter, so each copy's listener keeps its own number.
                button.onClick.AddListener(() => screen.ButtonSelectStyle(slot));
                changed = true;
            }

            EventTrigger[] triggers = clone.GetComponentsInChildren<EventTrigger>(true);
            foreach (EventTrigger trigger in triggers)
            {
                foreach (EventTrigger.Entry entry in trigger.triggers)
                {
                    if (!CallsSelectStyle(entry.callback))
                        continue;

                    // As with the buttons, the copied call that selects row 3's slot is dropped.
                    entry.callback = new EventTrigger.TriggerEvent();
                    entry.callback.AddListener(_ => screen.ButtonSelectStyle(slot));
                    changed = true;
                }
            }

            // No call to ButtonSelectStyle was found, so the first Button is made to select the slot.
            if (!changed && buttons.Length > 0)
            {
                buttons[0].onClick = new Button.ButtonClickedEvent();
                buttons[0].onClick.AddListener(() => screen.ButtonSelectStyle(slot));
                changed = true;
            }

            // False when the copy has no Button and no matching trigger, which makes AddRows
            // remove every copy.
            return changed;
        }

        private static bool CallsSelectStyle(UnityEventBase clicked)
        {
            // Only the method name is compared, not the object it is called on.
            for (int i = 0; i < clicked.GetPersistentEventCount(); i++)
                if (clicked.GetPersistentMethodName(i) == "ButtonSelectStyle")
                    return true;

            return false;
        }

        /// <summary>
        ///     The clone's texts still read 3. Any text other than the name that reads only 3
        ///     is given the slot's number.
        /// </summary>
        private static void SetNumber(GameObject clone, TextMeshProUGUI nameText, int number)
        {
            foreach (TextMeshProUGUI text in clone.GetComponentsInChildren<TextMeshProUGUI>(true))
            {
                // Trailing dashes, dots and spaces are ignored, so "3." and "3 -" both count as 3.
                string t = (text.text ?? "").Trim().TrimEnd('-', '.', ' ');
                // Every 3 in the text is replaced, so "3." for slot 7 becomes "7.". The name text
                // is skipped because it holds the slot's name.
                if (text != nameText && t == "3")
                    text.text = text.text.Replace("3", number.ToString());
            }
        }

        /// <summary>
        ///     Makes room for the added rows, and says what it did. The panel and the list grow
        ///     unless they size themselves.
        /// </summary>
        private static string Grow(GameObject panelObject, Transform list, float amount)
        {
            RectTransform panel = panelObject != null ? panelObject.transform as RectTransform : null;
            RectTransform growList = list as RectTransform;
            // Checked before any change, so a zero step leaves every size as it is.
            if (amount < 1) return "not resized";

            List<string> how = new List<string>();

            // A ContentSizeFitter would overwrite a size set here.
            if (panel != null && panel.GetComponent<ContentSizeFitter>() == null)
            {
                float beforeHeight = panel.rect.height;
                panel.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, beforeHeight + amount);
                how.Add($"'{panel.name}' {beforeHeight:0} to {panel.rect.height:0} tall");
            }

            // A list inside the panel whose vertical anchors differ is stretched, so it has
            // already grown with the panel.
            bool listIsPanel = panel != null && growList != null && growList.IsChildOf(panel) &&
                               !Mathf.Approximately(growList.anchorMin.y, growList.anchorMax.y);

            // A list stretched inside the panel already grows with it, so only a list that isn't
            // is resized.
            if (growList != null && growList != panel && !listIsPanel && growList.GetComponent<ContentSizeFitter>() == null)
            {
                float beforeHeight = growList.rect.height;
                growList.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, beforeHeight + amount);
                how.Add($"'{growList.name}' {beforeHeight:0} to {growList.rect.height:0} tall");
            }

            // Marked for rebuild so any layout group places the new rows.
            if (growList != null)
                LayoutRebuilder.MarkLayoutForRebuild(growList);

            return how.Count > 0 ? string.Join(", ", how) : "sizes itself";
        }

        /// <summary>
        ///     Moves the panel up or down, with its anchors as they are, so it stays on screen
        ///     8 pixels from the top and bottom edges.
        /// </summary>
        private static void KeepOnScreen(RectTransform rect)
        {
            Canvas canvas = rect.GetComponentInParent<Canvas>();
            if (canvas == null) return;
            canvas = canvas.rootCanvas;

            // Overlay canvases are converted with a null camera.
            Camera camera = canvas.renderMode == RenderMode.ScreenSpaceOverlay ? null : canvas.worldCamera;
            Vector3[] corners = new Vector3[4];
            rect.GetWorldCorners(corners);

            // These end up as the lowest and highest screen y of the four corners.
            float bottom = float.MaxValue, top = float.MinValue;
            foreach (Vector3 corner in corners)
            {
                float y = RectTransformUtility.WorldToScreenPoint(camera, corner).y;
                bottom = Mathf.Min(bottom, y);
                top = Mathf.Max(top, y);
            }

            float move = 0;
            // A panel taller than the screen less two 8 pixel margins is lined up with the top
            // margin, so its top stays visible. On a screen 1080 high, a bottom at 2 moves the
            // panel up 6.
            if (top - bottom > Screen.height - 16)
                move = Screen.height - 8 - top;
            else if (bottom < 8)
                move = 8 - bottom;
            else if (top > Screen.height - 8)
                move = Screen.height - 8 - top;

            // Moves under half a pixel are skipped.
            if (Mathf.Abs(move) < 0.5f || !(rect.parent is RectTransform parent))
                return;

            // The pivot is shifted by the same screen distance and turned back into a world point
            // on the parent's plane. If that fails, the panel stays where it is.
            Vector2 screenPoint = RectTransformUtility.WorldToScreenPoint(camera, rect.position);
            if (RectTransformUtility.ScreenPointToWorldPointInRectangle(
                    parent, screenPoint + new Vector2(0, move), camera, out Vector3 world))
                rect.position = world;
        }

        /// <summary>
        ///     For when the rows can't be copied: hidden stand-ins fill the text and highlight
        ///     lists up to nine, so code reaching for slots 4-9 finds something. They live under a
        ///     disabled object so nothing draws or lays them out.
        /// </summary>
        private static void AddStandIns(CustomizationUIController screen, List<TextMeshProUGUI> texts, List<GameObject> bgs)
        {
            GameObject holder = new GameObject("OutfitSlots Hidden Rows");
            holder.SetActive(false);
            holder.transform.SetParent(screen.transform, false);

            while (texts.Count < Slots.Count)
            {
                GameObject go = new GameObject("Name " + (texts.Count + 1));
                go.transform.SetParent(holder.transform, false);
                texts.Add(go.AddComponent<TextMeshProUGUI>());
            }
            while (bgs.Count < Slots.Count)
            {
                GameObject go = new GameObject("Highlight " + (bgs.Count + 1));
                go.transform.SetParent(holder.transform, false);
                bgs.Add(go);
            }
        }

        private static string PathBelow(Transform root, Transform child)
        {
            List<string> parts = new List<string>();
            // Climbing stops below root, so root's own name isn't part of the path, and child ==
            // root gives "".
            for (Transform t = child; t != null && t != (Transform)root; t = t.parent) parts.Add(t.name);
            parts.Reverse();
            return string.Join("/", parts);
        }

        /// <summary>
        /// An empty path means the text or highlight is the row itself.
        /// </summary>
        private static Transform Find(Transform root, string path) => path == "" ? root : root.Find(path);

        /// <summary>The panel's hierarchy as text, for the debug log.</summary>
        private static string Describe(Transform root)
        {
            StringBuilder text = new StringBuilder();
            Describe(root, 0, text);
            return text.ToString();
        }

        private static void Describe(Transform t, int depth, StringBuilder text)
        {
            // Two spaces per level. "(off)" means the object itself is inactive, whatever its
            // parents are.
            text.Append(' ', depth * 2).Append(t.name);
            if (!t.gameObject.activeSelf) text.Append(" (off)");

            if (t is RectTransform rect)
                text.Append($" {rect.rect.width:0}x{rect.rect.height:0} at {rect.anchoredPosition}");

            foreach (Component component in t.GetComponents<Component>())
                if (component != null && !(component is Transform))
                    text.Append(" [").Append(component.GetType().Name).Append(']');

            text.Append('\n');
            foreach (Transform child in t) Describe(child, depth + 1, text);
        }
    }
}
