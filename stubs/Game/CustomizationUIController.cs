// Stand-in for the game's own classes (written for this project, not the game's code): the outfit
// screen, built in code on its own overlay canvas, with its list of three styles.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The outfit screen: the worn style's number opens the style list; picking a row wears that
/// style; Save keeps the edited outfit, Cancel goes back to the style worn at open.
/// </summary>
public class CustomizationUIController : MonoBehaviour
{
    private const int Styles = 3;
    private const float RowHeight = 40f, RowSpacing = 4f, ListPadding = 8f;

    private GameObject _customizationPanel;
    private GameObject _styleDropdownPanel;
    private List<TextMeshProUGUI> _styleTexts = new List<TextMeshProUGUI>();
    private List<GameObject> _styleSelectedBgs = new List<GameObject>();
    private TextMeshProUGUI _styleNumText;
    private int _openedIndex;

    /// <summary>The outfit being edited.</summary>
    public CustomizationData _customizationData;

    private static readonly Color PanelColor = new Color(0.12f, 0.1f, 0.14f, 0.95f);
    private static readonly Color ButtonColor = new Color(0.3f, 0.24f, 0.3f, 1f);
    private static readonly Color HighlightColor = new Color(0.9f, 0.7f, 0.3f, 0.5f);

    /// <summary>
    /// Canvas (overlay, order 10) > "Customization Panel" 1200x1000 at the centre > "Style Button",
    /// "Save Button", "Cancel Button", "Style Dropdown" (pivot at its top, 700 px below the
    /// screen's top) > "List" (stretched, VerticalLayoutGroup) > "Style 1".."Style 3".
    /// </summary>
    private void Awake()
    {
        var canvasRect = Part("Outfit Screen Canvas", transform, Vector2.zero, Vector2.one, Half, Vector2.zero, Vector2.zero);
        var canvas = canvasRect.gameObject.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        canvas.sortingOrder = 10;

        var panel = Part("Customization Panel", canvasRect, Half, Half, Half, Vector2.zero, new Vector2(1200f, 1000f));
        Fill(panel, PanelColor);
        _customizationPanel = panel.gameObject;
        Label(Part("Title", panel, new Vector2(0f, 1f), Vector2.one, new Vector2(0.5f, 1f), new Vector2(0f, -20f), new Vector2(0f, 60f)), "Outfit", 36f);

        var styleButton = Part("Style Button", panel, TopLeft, TopLeft, TopLeft, new Vector2(40f, -590f), new Vector2(360f, 60f));
        Clickable(styleButton, nameof(ButtonOpenStyleDropdown), null);
        _styleNumText = Label(Stretched("Style Number", styleButton), "1", 40f);

        var save = Part("Save Button", panel, Vector2.right, Vector2.right, Vector2.right, new Vector2(-40f, 40f), new Vector2(200f, 60f));
        Clickable(save, nameof(CloseAvatarPanel), true);
        Label(Stretched("Text", save), "Save", 30f);
        var cancel = Part("Cancel Button", panel, Vector2.right, Vector2.right, Vector2.right, new Vector2(-260f, 40f), new Vector2(200f, 60f));
        Clickable(cancel, nameof(CloseAvatarPanel), false);
        Label(Stretched("Text", cancel), "Cancel", 30f);

        float listHeight = 2f * ListPadding + Styles * RowHeight + (Styles - 1) * RowSpacing;
        var dropdown = Part("Style Dropdown", panel, TopLeft, TopLeft, new Vector2(0.5f, 1f), new Vector2(220f, -660f), new Vector2(360f, listHeight));
        Fill(dropdown, PanelColor);
        _styleDropdownPanel = dropdown.gameObject;
        var list = Stretched("List", dropdown);
        var layout = list.gameObject.AddComponent<VerticalLayoutGroup>();
        layout.padding = new RectOffset((int)ListPadding, (int)ListPadding, (int)ListPadding, (int)ListPadding);
        layout.spacing = RowSpacing;

        for (int i = 0; i < Styles; i++)
        {
            var row = Part("Style " + (i + 1), list, TopLeft, Vector2.one, new Vector2(0.5f, 1f),
                new Vector2(0f, -(ListPadding + i * (RowHeight + RowSpacing))), new Vector2(-2f * ListPadding, RowHeight));
            Clickable(row, nameof(ButtonSelectStyle), i);
            var highlight = Stretched("Highlight", row);
            Fill(highlight, HighlightColor).raycastTarget = false;
            _styleSelectedBgs.Add(highlight.gameObject);
            Label(Part("Number", row, Vector2.zero, Vector2.up, new Vector2(0f, 0.5f), new Vector2(8f, 0f), new Vector2(32f, 0f)), (i + 1).ToString(), 30f);
            var name = Stretched("Name", row);
            name.offsetMin = new Vector2(48f, 0f);
            name.offsetMax = new Vector2(-8f, 0f);
            _styleTexts.Add(Label(name, "", 26f));
        }
        _styleDropdownPanel.SetActive(false);
        _customizationPanel.SetActive(false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start() { }

    /// <summary>Opens the screen on a copy of the worn outfit.</summary>
    public void OpenAvatarPanel()
    {
        var data = DataManager.I;
        if (data == null || data.PlayerDataZip == null) return;
        _customizationPanel.SetActive(true);
        _styleDropdownPanel.SetActive(false);
        _customizationData = new CustomizationData(data.CustomizationData);
        _openedIndex = data.PlayerDataZip.SelectedStyleIndex;
        InitStyleDropdown();
    }

    /// <summary>Fills the rows with the styles' names and marks the worn one.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void InitStyleDropdown()
    {
        var data = DataManager.I;
        var zip = data != null ? data.PlayerDataZip : null;
        if (zip == null) return;
        for (int i = 0; i < _styleTexts.Count; i++)
            if (_styleTexts[i] != null)
                _styleTexts[i].text = zip.StyleNames != null && i < zip.StyleNames.Count ? zip.StyleNames[i] : "";
        ShowWorn(zip.SelectedStyleIndex);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ButtonOpenStyleDropdown() => _styleDropdownPanel.SetActive(true);

    /// <summary>Wears the style of the row and closes the list.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ButtonSelectStyle(int index)
    {
        var data = DataManager.I;
        var zip = data != null ? data.PlayerDataZip : null;
        if (zip == null) return;
        zip.SelectedStyleIndex = index;
        _customizationData = new CustomizationData(zip.CurrentCustomizationDataIDs);
        ShowWorn(index);
        _styleDropdownPanel.SetActive(false);
    }

    /// <summary>Closes the screen; save keeps the outfit in the worn style, otherwise the style
    /// worn at open is put back.</summary>
    public void CloseAvatarPanel(bool save)
    {
        var data = DataManager.I;
        var zip = data != null ? data.PlayerDataZip : null;
        if (zip != null && save && _customizationData != null)
        {
            zip.CurrentCustomizationDataIDs = new CustomizationDataIDs3(_customizationData);
            data.CustomizationData = new CustomizationData(_customizationData);
            data.SavePlayerZipData();
            var channel = TextChannelManager.I;
            if (channel != null && channel.MainCustomizationController != null)
                channel.MainCustomizationController.ApplyCustomization(data.CustomizationData);
        }
        else if (zip != null && !save && _customizationPanel.activeSelf)
        {
            zip.SelectedStyleIndex = _openedIndex;
            _customizationData = new CustomizationData(data.CustomizationData);
        }
        _styleDropdownPanel.SetActive(false);
        _customizationPanel.SetActive(false);
    }

    /// <summary>Renames the worn style.</summary>
    public void SetStyleName(string name)
    {
        var data = DataManager.I;
        var zip = data != null ? data.PlayerDataZip : null;
        if (zip == null || zip.SelectedStyleIndex < 0) return;
        int index = zip.SelectedStyleIndex;
        if (zip.StyleNames == null) zip.StyleNames = new List<string>();
        while (zip.StyleNames.Count <= index) zip.StyleNames.Add("");
        zip.StyleNames[index] = name ?? "";
        if (index < _styleTexts.Count && _styleTexts[index] != null) _styleTexts[index].text = name ?? "";
    }

    /// <summary>Sets the shape of a part (an AppearanceType or OutfitType name) in the edited
    /// outfit; throws ArgumentException for an unknown part.</summary>
    public void SetPart(string part, int shape)
    {
        if (_customizationData == null) _customizationData = new CustomizationData(DataManager.I?.CustomizationData);
        if (Enum.TryParse(part, true, out AppearanceType body) && Enum.IsDefined(typeof(AppearanceType), body))
            SetShape(_customizationData.AppearanceToShapeAndColors, body, shape);
        else if (Enum.TryParse(part, true, out OutfitType garment) && Enum.IsDefined(typeof(OutfitType), garment))
            SetShape(_customizationData.OutfitToShapeAndColors, garment, shape);
        else
            throw new ArgumentException("No outfit part is called " + part);
    }

    private static void SetShape<T>(Dictionary<T, ShapeAndColorsData> parts, T part, int shape)
    {
        if (!parts.TryGetValue(part, out var data) || data == null)
            parts[part] = data = new ShapeAndColorsData(shape, new List<int>());
        data.ShapeIndex = shape;
    }

    private void ShowWorn(int index)
    {
        for (int i = 0; i < _styleSelectedBgs.Count; i++)
            if (_styleSelectedBgs[i] != null) _styleSelectedBgs[i].SetActive(i == index);
        if (_styleNumText != null) _styleNumText.text = (index + 1).ToString();
    }

    private static readonly Vector2 Half = new Vector2(0.5f, 0.5f), TopLeft = new Vector2(0f, 1f);

    private static RectTransform Part(string name, Transform parent, Vector2 anchorMin, Vector2 anchorMax,
        Vector2 pivot, Vector2 position, Vector2 size)
    {
        var rect = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        rect.SetParent(parent, false);
        rect.anchorMin = anchorMin;
        rect.anchorMax = anchorMax;
        rect.pivot = pivot;
        rect.anchoredPosition = position;
        rect.sizeDelta = size;
        return rect;
    }

    private static RectTransform Stretched(string name, Transform parent) =>
        Part(name, parent, Vector2.zero, Vector2.one, Half, Vector2.zero, Vector2.zero);

    private static Image Fill(RectTransform rect, Color color)
    {
        var image = rect.gameObject.AddComponent<Image>();
        image.color = color;
        return image;
    }

    private static TextMeshProUGUI Label(RectTransform rect, string text, float size)
    {
        var label = rect.gameObject.AddComponent<TextMeshProUGUI>();
        label.text = text;
        label.fontSize = size;
        label.color = Color.white;
        label.raycastTarget = false;
        return label;
    }

    /// <summary>A button whose click calls one of this screen's methods, as a persistent call.</summary>
    private void Clickable(RectTransform rect, string method, object argument)
    {
        Fill(rect, ButtonColor);
        // Unity's UnityEvent has no public AddPersistentCall: in Unity, persistent calls are added
        // only through the editor's UnityEventTools, and code running in the game can only use
        // AddListener.
        rect.gameObject.AddComponent<Button>().onClick.AddPersistentCall(this, method, argument);
    }
}
