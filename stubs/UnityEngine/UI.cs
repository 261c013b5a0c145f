// Stand-in for the Unity engine (written for this project's host, not the real engine):
// uGUI - RectTransform geometry, canvases, graphics, buttons, layout, raycast clicks and the ui listing.
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UnityEngine
{
    /// <summary>
    /// A rect placed in its parent's rect: the anchors pick a part of the parent's rect, sizeDelta is
    /// added to that size, and the pivot sits at anchoredPosition from the anchors' point (the point
    /// between the anchors chosen by the pivot). World space is screen pixels, bottom-left origin.
    /// </summary>
    public sealed class RectTransform : Transform
    {
        public enum Axis { Horizontal, Vertical }
        public enum Edge { Left, Right, Top, Bottom }

        Vector2 min = new Vector2(.5f, .5f), max = new Vector2(.5f, .5f), piv = new Vector2(.5f, .5f), anchored, size = new Vector2(100, 100);
        float z;

        public Vector2 anchorMin { get => min; set => min = value; }
        public Vector2 anchorMax { get => max; set => max = value; }
        public Vector2 pivot { get => piv; set => piv = value; }
        public Vector2 anchoredPosition { get => anchored; set => anchored = value; }
        public Vector2 sizeDelta { get => size; set => size = value; }

        /// <summary>A root screen canvas's own rect covers the screen, whatever its fields say.</summary>
        bool ScreenRoot => go != null && go.GetComponent<Canvas>() is Canvas c && c.IsRoot && c.renderMode != RenderMode.WorldSpace;
        Rect ParentRect => parentT is RectTransform p ? p.rect : Rect.zero;
        Vector2 AnchorPoint(Rect parent) => parent.position + Vector2.Scale(parent.size, min + Vector2.Scale(max - min, piv));

        /// <summary>The rect relative to the pivot, in local space.</summary>
        public Rect rect
        {
            get
            {
                if (ScreenRoot) return new Rect(-Screen.width / 2f, -Screen.height / 2f, Screen.width, Screen.height);
                var s = Vector2.Scale(ParentRect.size, max - min) + size;
                return new Rect(-piv.x * s.x, -piv.y * s.y, s.x, s.y);
            }
        }

        public override Vector3 localPosition
        {
            get
            {
                if (ScreenRoot) return new Vector3(Screen.width / 2f, Screen.height / 2f, 0) - (parentT is null ? Vector3.zero : parentT.position);
                var p = AnchorPoint(ParentRect) + anchored;
                return new Vector3(p.x, p.y, z);
            }
            set
            {
                if (ScreenRoot) return;
                anchored = (Vector2)value - AnchorPoint(ParentRect);
                z = value.z;
            }
        }

        /// <summary>The lower-left corner relative to the anchors' lower-left corner.</summary>
        public Vector2 offsetMin
        {
            get => anchored - Vector2.Scale(size, piv);
            set { var top = offsetMax; size = top - value; anchored = value + Vector2.Scale(size, piv); }
        }
        /// <summary>The upper-right corner relative to the anchors' upper-right corner.</summary>
        public Vector2 offsetMax
        {
            get => anchored + Vector2.Scale(size, Vector2.one - piv);
            set { var bottom = offsetMin; size = value - bottom; anchored = bottom + Vector2.Scale(size, piv); }
        }

        /// <summary>Makes the rect this long along the axis, keeping the anchors and the pivot's place.</summary>
        public void SetSizeWithCurrentAnchors(Axis axis, float length)
        {
            int i = (int)axis;
            size[i] = length - ParentRect.size[i] * (max[i] - min[i]);
        }

        /// <summary>Anchors the rect to one parent edge, inset from it, with the given length along that axis.</summary>
        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float length)
        {
            int i = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool far = edge == Edge.Top || edge == Edge.Right;
            min[i] = max[i] = far ? 1 : 0;
            size[i] = length;
            anchored[i] = far ? -inset - length * (1 - piv[i]) : inset + length * piv[i];
        }

        /// <summary>Bottom-left, top-left, top-right, bottom-right.</summary>
        public void GetWorldCorners(Vector3[] corners)
        {
            var r = rect;
            var p = position;
            corners[0] = new Vector3(p.x + r.xMin, p.y + r.yMin, p.z);
            corners[1] = new Vector3(p.x + r.xMin, p.y + r.yMax, p.z);
            corners[2] = new Vector3(p.x + r.xMax, p.y + r.yMax, p.z);
            corners[3] = new Vector3(p.x + r.xMax, p.y + r.yMin, p.z);
        }
        /// <summary>The rect in screen pixels, bottom-left origin.</summary>
        internal Rect ScreenRect { get { var r = rect; var p = position; return new Rect(p.x + r.x, p.y + r.y, r.width, r.height); } }

        internal override void CopyGeometry(Transform src)
        {
            base.CopyGeometry(src);
            if (src is RectTransform r) { min = r.min; max = r.max; piv = r.piv; anchored = r.anchored; size = r.size; z = r.z; }
        }
    }

    public enum RenderMode { ScreenSpaceOverlay, WorldSpace }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public int sortingOrder { get; set; }
        public Camera worldCamera { get; set; }
        internal override bool WantsRect => true;
        internal bool IsRoot { get { for (var t = transform.parentT; t is object; t = t.parentT) if (t.gameObject.GetComponent<Canvas>() != null) return false; return true; } }
        /// <summary>The outermost canvas this one is in (itself when it is a root).</summary>
        public Canvas rootCanvas
        {
            get
            {
                var found = this;
                for (var t = transform.parentT; t is object; t = t.parentT) if (t.gameObject.GetComponent<Canvas>() is Canvas c) found = c;
                return found;
            }
        }
        /// <summary>Runs layout now.</summary>
        public static void ForceUpdateCanvases() => UISystem.Layout();
    }

    public sealed class CanvasRenderer : Component { }

    public static class RectTransformUtility
    {
        /// <summary>World space is screen space here, whatever the camera.</summary>
        public static Vector2 WorldToScreenPoint(Camera cam, Vector3 worldPoint) => new Vector2(worldPoint.x, worldPoint.y);
        public static bool ScreenPointToWorldPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector3 worldPoint)
        {
            worldPoint = new Vector3(screenPoint.x, screenPoint.y, rect.position.z);
            return true;
        }
        public static bool RectangleContainsScreenPoint(RectTransform rect, Vector2 screenPoint, Camera cam) => rect.ScreenRect.Contains(screenPoint);
    }

    /// <summary>Layout passes, raycast clicks and the ui lines of the screen listing.</summary>
    internal static class UISystem
    {
        /// <summary>Enabled root canvases on active objects, by sortingOrder, then hierarchy order.</summary>
        static List<Canvas> RootCanvases() =>
            Engine.AllGameObjects().Where(g => g.activeInHierarchy).Select(g => g.GetComponent<Canvas>())
                .Where(c => c != null && c.enabled && c.IsRoot).OrderBy(c => c.sortingOrder).ToList();

        /// <summary>Active objects under a canvas in draw order, skipping disabled nested canvases.</summary>
        static IEnumerable<GameObject> Drawn(GameObject g)
        {
            if (!g.active || g.GetComponent<Canvas>() is Canvas c && !c.enabled) yield break;
            yield return g;
            foreach (var child in g.transform.children.ToArray())
                foreach (var d in Drawn(child.gameObject)) yield return d;
        }

        internal static void Click()
        {
            var point = (Vector2)Input.mousePosition;
            Graphic hit = null;
            foreach (var canvas in RootCanvases())
                foreach (var g in Drawn(canvas.gameObject))
                    foreach (var graphic in g.GetComponents<Graphic>())
                        if (graphic.enabled && graphic.raycastTarget && graphic.rectTransform != null && graphic.rectTransform.ScreenRect.Contains(point))
                            hit = graphic;
            EngineLoop.LastUiClick = hit != null ? hit.name : "";
            if (hit == null) return;
            try
            {
                for (var t = hit.transform; t is object; t = t.parentT)
                {
                    if (t.gameObject.GetComponent<Button>() is Button button && button.enabled)
                    {
                        if (button.interactable) button.onClick.Invoke();
                        return;
                    }
                    foreach (var trigger in t.gameObject.GetComponents<EventTrigger>())
                    {
                        if (!trigger.enabled) continue;
                        var entries = trigger.triggers.Where(e => e.eventID == EventTriggerType.PointerClick).ToList();
                        if (entries.Count == 0) continue;
                        var data = new PointerEventData();
                        foreach (var entry in entries) entry.callback?.Invoke(data);
                        return;
                    }
                }
            }
            catch (Exception e) { Debug.LogException(e); }
        }

        /// <summary>
        /// Fitters and layout groups, deepest objects first so a list's height is known before its
        /// parent lays it out; twice, so widths handed down settle too.
        /// </summary>
        internal static void Layout()
        {
            for (int pass = 0; pass < 2; pass++)
            {
                var all = Engine.AllGameObjects().Where(g => g.activeInHierarchy).ToList();
                all.Reverse();
                foreach (var g in all)
                {
                    var fitter = g.GetComponent<ContentSizeFitter>();
                    if (fitter != null && fitter.enabled) fitter.Fit();
                    var group = g.GetComponent<LayoutGroup>();
                    if (group != null && group.enabled) group.Arrange();
                }
            }
        }

        internal static IEnumerable<string> DescribeLines()
        {
            foreach (var canvas in RootCanvases())
                foreach (var g in Drawn(canvas.gameObject))
                    foreach (var c in g.GetComponents<Graphic>())
                    {
                        if (!c.enabled || c.rectTransform == null) continue;
                        var r = c.rectTransform.ScreenRect;
                        var box = EngineLoop.Box(new Rect(r.x, Screen.height - r.yMax, r.width, r.height));
                        if (c is TMP_Text text) yield return $"ui text {box} {EngineLoop.Quote(text.text)} size {Mathf.RoundToInt(text.fontSize)}";
                        else if (c is Image) yield return $"ui image {box}";
                    }
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>Something drawn on a canvas; a raycast target unless switched off.</summary>
    public abstract class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
        internal override bool WantsRect => true;
    }

    public class Image : Graphic { }

    public sealed class GraphicRaycaster : UIBehaviour { }

    public class Selectable : UIBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        [Serializable] public class ButtonClickedEvent : Events.UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding { get; set; } = new RectOffset();
        public TextAnchor childAlignment { get; set; }
        internal override bool WantsRect => true;
        internal RectTransform Rect => transform as RectTransform;
        /// <summary>The active RectTransform children, in sibling order.</summary>
        internal List<RectTransform> Children => transform.children.OfType<RectTransform>().Where(c => c.gameObject.activeSelf).ToList();
        internal abstract void Arrange();
        internal abstract Vector2 PreferredSize();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
        public float spacing { get; set; }
        public bool childForceExpandWidth { get; set; } = true;
        public bool childControlWidth { get; set; }
    }

    /// <summary>
    /// Lays its active children top-down from its top edge + padding.top, each keeping its height,
    /// spacing between; widths fill the list (less padding) when childForceExpandWidth or
    /// childControlWidth, else keep their own and follow childAlignment.
    /// </summary>
    public class VerticalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
        internal override void Arrange()
        {
            var own = Rect.rect;
            var kids = Children;
            float innerWidth = own.width - padding.horizontal;
            float total = kids.Sum(k => k.rect.height) + spacing * Math.Max(0, kids.Count - 1);
            int column = (int)childAlignment % 3, row = (int)childAlignment / 3;
            float y = padding.top + Math.Max(0, own.height - padding.vertical - total) * row / 2f;
            foreach (var k in kids)
            {
                float height = k.rect.height;
                float width = childForceExpandWidth || childControlWidth ? innerWidth : k.rect.width;
                k.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Left, padding.left + (innerWidth - width) * column / 2f, width);
                k.SetInsetAndSizeFromParentEdge(RectTransform.Edge.Top, y, height);
                y += height + spacing;
            }
        }
        internal override Vector2 PreferredSize()
        {
            var kids = Children;
            return new Vector2(padding.horizontal + (kids.Count == 0 ? 0 : kids.Max(k => k.rect.width)),
                padding.vertical + kids.Sum(k => k.rect.height) + spacing * Math.Max(0, kids.Count - 1));
        }
    }

    /// <summary>PreferredSize sizes the object to what its layout group lays out.</summary>
    public class ContentSizeFitter : UIBehaviour
    {
        public enum FitMode { Unconstrained, PreferredSize }
        public FitMode horizontalFit { get; set; }
        public FitMode verticalFit { get; set; }
        internal override bool WantsRect => true;
        internal void Fit()
        {
            var group = GetComponent<LayoutGroup>();
            if (group == null || !group.enabled || !(transform is RectTransform rect)) return;
            var preferred = group.PreferredSize();
            if (horizontalFit == FitMode.PreferredSize) rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Horizontal, preferred.x);
            if (verticalFit == FitMode.PreferredSize) rect.SetSizeWithCurrentAnchors(RectTransform.Axis.Vertical, preferred.y);
        }
    }

    /// <summary>Layout runs every frame anyway.</summary>
    public static class LayoutRebuilder
    {
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
