/*
 * Draws an IMGUI panel listing slots 1 to Slots.Total with their names, plus an optional bar icon
 * that opens the panel or, on right-click, moves to the next outfit. OnGUI only records clicks in
 * fields. Update reads and clears them on its next run, does the toggling and outfit changes, and
 * then keeps IsMouseOver and the click blocker in step with where the panel was last drawn. The
 * panel isn't drawn while a game screen is open or PanelStack hides panels. When the mod is off,
 * the panel shows how to switch the other mod's slots off instead of the list. Swap messages stay
 * under the list for StatusSeconds.
 */
using System;
using PeldaDex.Shared;
using UnityEngine;

namespace OutfitSlots
{
    /// <summary>
    /// The quick-swap panel for telling the slots apart and putting an outfit on.
    /// </summary>
    internal sealed class OutfitWindow : MonoBehaviour
    {
        /// <summary>
        /// The same id is given to IconBar.Draw and PanelStack.Place.
        /// </summary>
        private const string PanelId   = "OutfitSlots";
        /// <summary>
        /// Layout sizes are in OnGUI units, and DrawWindow converts them to screen pixels for the
        /// click blocker.
        /// </summary>
        private const float  Width = 300f, Pad = 10f;
        private const float  HeaderHeight = 24f, RowHeight = 28f, Gap = 3f;
        /// <summary>
        /// The list is never taller than this many rows; beyond that it scrolls.
        /// </summary>
        private const int    MostRows = 12;
        private const float  ScrollbarWidth  = 16f;
        private const float  StatusHeight = 22f, NumberWidth = 26f;
        private const float  TagWidth = 62f;
        private const float  StatusSeconds = 4f;

        // Keeps the mouse from clicking the game behind the panel.
        private ClickBlocker _blocker;

        private static OutfitWindow _instance;

        private bool    _open;
        /// <summary>
        /// The three fields below are set by OnGUI and taken and reset by Update.
        /// </summary>
        private bool    _iconClicked;
        private bool    _iconRightClicked;
        private int     _picked = -1;
        /// <summary>
        /// Copied in Update, so every OnGUI pass in a frame sees the same value.
        /// </summary>
        private bool    _screenOpen;
        private Vector2 _scroll;
        /// <summary>
        /// -2 matches neither a slot nor the -1 used when no save is loaded, so the next draw
        /// always scrolls to the worn row.
        /// </summary>
        private int     _scrolledFor = -2;     // wearing slot when the list was last scrolled
        private string  _status;
        private float   _statusUntil;
        /// <summary>
        /// Starting far in the past makes UpdateMouseOver treat the panel as not drawn until its
        /// first draw.
        /// </summary>
        private int     _drawnFrame = -100;

        private Rect _screenRect;  // this window on the screen, in its pixels

        /// <summary>Whether the mouse is over the panel right now.</summary>
        internal static bool IsMouseOver { get; private set; }

        private static Settings S { get { return Plugin.Settings; } }

        private void Awake()
        {
            _instance = this;            // window is created once, in Plugin.Awake
            _blocker = new ClickBlocker("PeldaDex OutfitSlots ClickBlocker");
        }

        private GUIStyle _boxStyle, _titleStyle, _keyStyle, _rowStyle, _wearingStyle,
                         _numberStyle, _nameStyle, _dimStyle, _tagStyle,
                         _messageStyle, _statusStyle, _tipStyle;

        private void OnDestroy()
        {
            // Only the current instance clears the shared static state.
            if (_instance == this) { _instance = null; IsMouseOver = false; }
            _blocker?.Destroy();
        }

        private void Update()
        {
            try
            {
                _screenOpen = Game.ScreenOpen;

                // The click fields are copied and cleared before anything acts on them, so each
                // click is handled once even if Wear throws.
                bool fromIcon = _iconClicked;
                bool fromIconRight = _iconRightClicked;
                int pickedNow = _picked;
                _iconClicked = false;
                _iconRightClicked = false;
                _picked = -1;

                // The toggle fires for the key, unless chat is being typed, or for an icon
                // left-click, and pressing both at once still toggles only once. Clearing the
                // status and scroll marker means a reopened panel shows no stale message and
                // scrolls to the worn row.
                if ((Input.GetKeyDown(S.ToggleKey.Value) && !IsChatOpen()) | fromIcon)
                {
                    _open = !_open;
                    _status = null;
                    _scrolledFor = -2;
                }

                if (fromIconRight && Slots.Active)
                    Wear(Swap.NextSlot());

                if (pickedNow >= 0) Wear(pickedNow);
            }
            catch (Exception e) { Plugin.Log.LogError(e); }

            // This sits outside the try, so the mouse state still updates when swap handling
            // throws.
            UpdateMouseOver();
        }

        private void Wear(int slot)
        {
            string message;
            try { message = Swap.Wear(slot); }
            catch (Exception e) { Plugin.Log.LogError(e); message = "Couldn't change outfit. See the BepInEx log."; }
            Status(message);
            // Only a message starting with "Wearing" closes the panel, and only when
            // CloseAfterSwap is set.
            if (_open && S.CloseAfterSwap.Value && message.StartsWith("Wearing", StringComparison.Ordinal)) _open = false;
        }

        private void UpdateMouseOver()
        {
            // The panel counts as drawn only if OnGUI drew it within the last two frames, because
            // it can stop drawing while _open stays true. For example, at frame 500 with the last
            // draw at 497, the blocker and IsMouseOver are released.
            bool drawing = _open && Time.frameCount - _drawnFrame <= 2;
            IsMouseOver = drawing && ClickBlocker.MouseIn(_screenRect);
            _blocker?.Update(drawing, _screenRect);
        }

        /// <summary>
        /// Whether the player is typing in the chat, so the toggle key is left alone.
        /// </summary>
        private static bool IsChatOpen()
        {
            TaskManager task = MonoSingleton<TaskManager>.I;
            // With no TaskManager, the player counts as not typing.
            return task != null && task.IsWriting;
        }

        private void Status(string text) { _status = text; _statusUntil = Time.unscaledTime + StatusSeconds; }

        private void OnGUI()
        {
            // The icon is drawn even when the panel is closed or the mod is off, and then it shows
            // the Off state.
            if (S.ShowIcon.Value)
            {
                var state = !Slots.Active ? IconBar.State.Off
                          : _open ? IconBar.State.Panel
                          : IconBar.State.Idle;
                var click = IconBar.Draw(PanelId, 35, Icon.Pixels, state,
                                         "Outfit Slots", S.ToggleKey.Value,
                                         Slots.Active ? "Right-click: next outfit" : null);
                if (click == IconBar.Click.Left) _iconClicked = true;
                else if (click == IconBar.Click.Right) _iconRightClicked = true;
            }

            // The icon above is still drawn when this returns.
            if (!_open || PanelStack.Hidden || _screenOpen) return;
            // Styles are built on the first draw, because GUI.skin can only be used inside OnGUI.
            if (_boxStyle == null) MakeStyles();

            // The matrix returned by Begin is restored in finally, so an exception can't leave the
            // GUI scaled.
            Matrix4x4 saved = PanelStack.Begin(out _);
            try { DrawWindow(); }
            catch (Exception e) when (!(e is ExitGUIException)) { Plugin.Log.LogError(e); }
            finally { PanelStack.End(saved); }
        }

        private void DrawWindow()
        {
            // With 12 rows, listHeight is 12 × 28 + 11 × 3 = 369 and the window height is 10 + 24
            // + 3 + 369 + 3 + 22 + 10 = 441.
            int rows = Mathf.Min(Slots.Total, MostRows);
            float listHeight = rows * RowHeight + (rows - 1) * Gap;

            float height = Pad + HeaderHeight + Gap + listHeight + Gap + StatusHeight + Pad;
            Rect window = PanelStack.Place(PanelId, 60, new Vector2(Width, height));

            // Where the panel is on the screen, for the click blocker.
            float toScreen = Screen.height / PanelStack.VirtualHeight;  // an OnGUI pixel, in screen pixels
            _screenRect = new Rect(window.x * toScreen, window.y * toScreen,
                                   window.width * toScreen, window.height * toScreen);
            // UpdateMouseOver compares this frame number against the current one.
            _drawnFrame = Time.frameCount;

            GUI.Box(window, GUIContent.none, _boxStyle);

            float x = window.x + Pad, width = window.width - 2 * Pad;
            float y = window.y + Pad;

            // The title and the key hint share one rectangle, one aligned left and the other
            // right.
            GUI.Label(new Rect(x, y, width, HeaderHeight), "<b>OUTFIT SLOTS</b>", _titleStyle);
            GUI.Label(new Rect(x, y, width, HeaderHeight), S.ToggleKey.Value + " to close", _keyStyle);
            y += HeaderHeight + Gap;

            Rect list = new Rect(x, y, width, listHeight);
            if (Slots.Active) DrawList(list);
            else GUI.Label(list,
                "Outfit Slots is off, because BlueSage QoL's own style slots 4-9 are on and " +
                "both change the same part of the game.\n\n" +
                "To use this mod, set EnableExtendedAvatarStyles = false in BepInEx\\config\\com.bluesage.ontogether.qoltweaks.beta.cfg " +
                "(or switch BlueSage's avatar styles off in its menu), then restart the game.",
                _messageStyle);
            y += listHeight + Gap;

            DrawStatus(new Rect(x, y, width, StatusHeight));
        }

        private void DrawList(Rect area)
        {
            // Before the save data is loaded, wearing is -1, so no row is marked and ScrollTo does
            // nothing.
            PlayerDataZip zip = Game.Data != null ? Game.Data.PlayerDataZip : null;
            int wearing = zip != null ? zip.SelectedStyleIndex : -1;

            // Up to 12 slots, this equals the list height exactly, and the 0.5 allows for float
            // rounding. With 20 slots it is 20 × 31 − 3 = 617, more than 369, so the list scrolls.
            float contentHeight = Slots.Total * (RowHeight + Gap) - Gap;
            bool scrolled = contentHeight > area.height + 0.5f;

            float rowWidth = scrolled ? area.width - ScrollbarWidth - Gap : area.width;
            // Inside a scroll view, coordinates start at zero; outside one, rows are placed at the
            // area's position.
            Vector2 origin = scrolled ? Vector2.zero : area.position;
            if (scrolled)
            {
                // Bring the worn outfit into view when the window opens or it changes.
                if (wearing != _scrolledFor) { _scrolledFor = wearing; ScrollTo(wearing, area.height); }
                // The content is exactly rowWidth wide, so only a vertical bar ever appears.
                _scroll = GUI.BeginScrollView(area, _scroll, new Rect(0f, 0f, rowWidth, contentHeight), false, false);
            }
            // The finally keeps EndScrollView paired with BeginScrollView even when drawing a row
            // throws.
            try { DrawRows(zip, wearing, origin, rowWidth); }
            finally { if (scrolled) GUI.EndScrollView(); }
        }

        /// <summary>
        /// The smallest change that puts that row fully inside the view: nothing happens for a
        /// row already in view.
        /// </summary>
        private void ScrollTo(int slot, float viewHeight)
        {
            if (slot < 0) return;
            // For example, row 15 has its top at 465. In a 369-high view at scroll 0, its bottom
            // at 493 is out of view, so the scroll becomes 124.
            float top = slot * (RowHeight + Gap);
            if (top < _scroll.y) _scroll.y = top;
            else if (top + RowHeight > _scroll.y + viewHeight) _scroll.y = top + RowHeight - viewHeight;
        }

        private void DrawRows(PlayerDataZip zip, int wearing, Vector2 origin, float rowWidth)
        {
            for (int slot = 0; slot < Slots.Total; slot++)
            {
                // Rows use the same spacing as ScrollTo, so the scroll offset lines up with them.
                Rect row = new Rect(origin.x, origin.y + slot * (RowHeight + Gap), rowWidth, RowHeight);
                bool isWearing = slot == wearing;
                // The click is only recorded here, and Update puts the outfit on.
                if (GUI.Button(row, GUIContent.none, isWearing ? _wearingStyle : _rowStyle)) _picked = slot;

                GUI.Label(new Rect(row.x + 8f, row.y, NumberWidth, row.height), (slot + 1).ToString(), _numberStyle);

                string name = Slots.Name(zip, slot).Trim();
                Rect text = new Rect(row.x + 8f + NumberWidth, row.y, row.width - 8f - NumberWidth - TagWidth, row.height);
                if (name.Length > 0) GUI.Label(text, name, _nameStyle);
                else GUI.Label(text, Slots.IsEmpty(slot) ? "empty" : "no name", _dimStyle);

                if (isWearing) GUI.Label(new Rect(row.xMax - TagWidth - 6f, row.y, TagWidth, row.height), "wearing", _tagStyle);
            }
        }

        private void DrawStatus(Rect row)
        {
            // A live status message replaces the tip. When the mod is off and no message is
            // showing, the line stays blank.
            if (_status != null && Time.unscaledTime < _statusUntil) { GUI.Label(row, _status, _statusStyle); return; }
            if (Slots.Active) GUI.Label(row, "Click an outfit to put it on", _tipStyle);
        }

        private void MakeStyles()
        {
            Color dim = new Color(1f, 1f, 1f, 0.55f);

            _boxStyle    = PanelStack.MakeStyle(TextAnchor.UpperLeft);
            _titleStyle  = Label(15, Color.white, TextAnchor.MiddleLeft);  _titleStyle.richText = true;
            _keyStyle    = Label(13, new Color(1f, 1f, 1f, 0.65f), TextAnchor.MiddleRight);
            _numberStyle = Label(15, new Color(1f, 1f, 1f, 0.65f), TextAnchor.MiddleLeft);
            _nameStyle   = Label(15, Color.white, TextAnchor.MiddleLeft);
            _dimStyle    = Label(15, dim, TextAnchor.MiddleLeft);
            _tagStyle    = Label(13, new Color32(140, 220, 120, 255), TextAnchor.MiddleRight);
            _tipStyle    = Label(14, new Color(1f, 1f, 1f, 0.65f), TextAnchor.MiddleLeft);
            _statusStyle = Label(14, new Color32(255, 217, 102, 255), TextAnchor.MiddleLeft);

            _messageStyle = Label(14, Color.white, TextAnchor.UpperLeft);
            _messageStyle.wordWrap = true;

            // The worn row uses the button's "on" look, so it appears pressed.
            _rowStyle = new GUIStyle(GUI.skin.button);
            _wearingStyle = new GUIStyle(GUI.skin.button);
            _wearingStyle.normal = GUI.skin.button.onNormal;
            _wearingStyle.hover = GUI.skin.button.onHover;
            _wearingStyle.active = GUI.skin.button.onActive;
        }

        /// <summary>
        /// Zero padding and margin keep text inside the rectangles given. Rich text is off, so
        /// angle brackets in slot names show as typed; only the title turns it back on.
        /// </summary>
        private static GUIStyle Label(int size, Color color, TextAnchor alignment)
        {
            return new GUIStyle(GUI.skin.label)
            {
                fontSize = size, alignment = alignment, richText = false, wordWrap = false,
                clipping = TextClipping.Clip, padding = new RectOffset(0, 0, 0, 0),
                margin = new RectOffset(0, 0, 0, 0),
                normal = { textColor = color },
            };
        }
    }
}
