/*
 * Adds wheel scrolling to a fixed-size list of rows by switching rows on and off, not by moving
 * them. Only a window of _shown rows starting at _first is active, and the list's layout is then
 * rebuilt around the active rows. Add attaches the component to the panel, builds the bar and
 * shows the top of the list. After that, Update passes wheel movement over the panel to SetFirst,
 * and Show jumps to a given row. The thumb's anchors come from the same window, so its height and
 * position show that window's share of the whole list.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace OutfitSlots
{
    // The panel the style list sits in never changes size, so the rows past
    // the ones it shows are scrolled instead: only the rows in view are on,
    // and a bar on the panel's edge shows where in the list they are.
    internal sealed class StyleListScroll : MonoBehaviour
    {
        /// <summary>
        /// Each wheel notch moves three rows. Any fraction of a row is kept in _wheel until it adds
        /// up to a whole row.
        /// </summary>
        private const float RowsPerNotch = 3f;
        private const float BarWidth = 6f;
        private const float BarInset = 4f;
        /// <summary>
        /// The space left clear at the top and bottom of the track. The full-height track is
        /// shortened by twice this amount.
        /// </summary>
        private const float BarEnds = 20f;

        private List<GameObject> _rows;
        private RectTransform _panel;
        private RectTransform _list;
        private RectTransform _thumb;
        private int _shown;
        /// <summary>
        /// Starting at -1 means the first SetFirst(0) is never skipped as unchanged.
        /// </summary>
        private int _first = -1;
        private float _wheel;

        /// <summary>
        /// Show uses a slot number directly as an index into rows, so the rows must be listed in
        /// slot order.
        /// </summary>
        public static StyleListScroll Add(GameObject panel, RectTransform list,
                                          List<GameObject> rows, int shown)
        {
            StyleListScroll scroll = panel.AddComponent<StyleListScroll>();
            scroll._rows = rows;
            scroll._panel = panel.transform as RectTransform;
            scroll._list = list;
            scroll._shown = shown;
            scroll.MakeBar();
            scroll.SetFirst(0);
            return scroll;
        }

        // Brings a row into view
        public void Show(int slot)
        {
            if (slot < _first || slot >= _first + _shown)
            {
                // Centres the row in the window. With 9 rows shown, slot 20 makes 16 the first
                // row, and SetFirst clamps the window near either end.
                SetFirst(slot - _shown / 2);
            }
        }

        private void Update()
        {
            float wheel = Input.mouseScrollDelta.y;
            if (Mathf.Abs(wheel) < 0.0001f)
            {
                return;
            }
            // Only over the panel
            if (_panel == null || !RectTransformUtility.RectangleContainsScreenPoint(
                    _panel, Input.mousePosition, CanvasCamera()))
            {
                // A leftover fraction is dropped when the pointer leaves the panel, so it does not
                // carry over into the next scroll.
                _wheel = 0f;
                return;
            }
            // In Unity, wheel up is positive, so it is subtracted here. One notch up gives -3,
            // which moves the window three rows toward the top.
            _wheel -= wheel * RowsPerNotch;
            // The cast truncates toward zero. A value of 1.5 steps one row and keeps 0.5, and -1.5
            // steps back one row and keeps -0.5.
            int step = (int)_wheel;
            if (step != 0)
            {
                _wheel -= step;
                SetFirst(_first + step);
            }
        }

        private void OnDisable()
        {
            // Any fraction left over when the window is closed is dropped.
            _wheel = 0f;
        }

        // The root canvas's camera, or none for an overlay canvas
        private Camera CanvasCamera()
        {
            Canvas canvas = _panel.GetComponentInParent<Canvas>();
            if (canvas == null)
            {
                return null;
            }
            canvas = canvas.rootCanvas;
            return canvas.renderMode != RenderMode.ScreenSpaceOverlay ? canvas.worldCamera : null;
        }

        private void SetFirst(int first)
        {
            // The clamp keeps a full window on screen whenever there are enough rows. With 30 rows
            // and 9 shown, first runs from 0 to 21, and with fewer rows than shown it stays at 0.
            first = Mathf.Clamp(first, 0, Mathf.Max(0, _rows.Count - _shown));
            // An unchanged window skips the rest of the method, so wheel input at the top or
            // bottom of the list does nothing.
            if (first == _first)
            {
                return;
            }
            _first = first;

            // Only the rows in view are on.
            for (int i = 0; i < _rows.Count; i++)
            {
                if (_rows[i] != null)
                {
                    // The Min limits the window to the rows that exist, and null entries are
                    // skipped.
                    _rows[i].SetActive(i >= first && i < first + Mathf.Min(_shown, _rows.Count - first));
                }
            }
            if (_thumb != null)
            {
                float count = Mathf.Max(_rows.Count, _shown);
                // The anchors are fractions of the list. With 30 rows, 9 shown and first at 21,
                // the thumb spans 0 to 0.3 of the track, measured from the bottom. A list of no
                // more rows than are shown fills the whole track.
                _thumb.anchorMin = new Vector2(0f, 1f - (first + _shown) / count);
                _thumb.anchorMax = new Vector2(1f, 1f - first / count);
                // Zero offsets make the thumb fill exactly the area between its anchors.
                _thumb.offsetMin = Vector2.zero;
                _thumb.offsetMax = Vector2.zero;
            }
            if (_list != null)
            {
                // The list is marked for a layout rebuild so the active rows are laid out again in
                // their new order.
                LayoutRebuilder.MarkLayoutForRebuild(_list);
            }
        }

        // The game gives no way to tell where in an overflowing column you are,
        // so a bar on the panel's own edge says so.
        private void MakeBar()
        {
            if (_panel == null)
            {
                return;
            }
            // The track is anchored to the panel's right edge and set BarInset in from it. It is
            // BarWidth wide and runs the full height less BarEnds at each end. The thumb is a
            // child of the track and is stretched by the anchors SetFirst gives it.
            RectTransform track = MakePart("OutfitSlots Scroll Track", _panel, 0.18f);
            track.anchorMin = new Vector2(1f, 0f);
            track.anchorMax = new Vector2(1f, 1f);
            track.pivot = new Vector2(1f, 0.5f);
            track.anchoredPosition = new Vector2(-BarInset, 0f);
            track.sizeDelta = new Vector2(BarWidth, -2f * BarEnds);
            _thumb = MakePart("OutfitSlots Scroll Thumb", track, 0.7f);
        }

        private static readonly Color BarColor = new Color(0.42f, 0.3f, 0.32f);

        private static RectTransform MakePart(string name, RectTransform parent, float alpha)
        {
            // Each part takes its parent's layer, so the same cameras draw it.
            var part = new GameObject(name, typeof(RectTransform), typeof(CanvasRenderer), typeof(Image))
            {
                layer = parent.gameObject.layer
            };
            var rect = (RectTransform)part.transform;
            rect.SetParent(parent, false);
            Image image = part.GetComponent<Image>();
            image.color = new Color(BarColor.r, BarColor.g, BarColor.b, alpha);
            // raycastTarget is turned off so the bar never catches clicks meant for the rows
            // beneath it.
            image.raycastTarget = false;
            return rect;
        }
    }
}
