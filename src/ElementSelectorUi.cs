/*
 * Builds and drives a radial element picker on a screen-space overlay canvas. Update waits for a
 * local player and builds the canvas, hub and one clickable disc per registry entry once. After
 * that, each frame it advances the open/close animation, repaints when ElementRegistry.Current
 * changes and toggles the wheel on the menu key. A click calls Select, which sets Current, writes
 * the display name to the SelectedElement config and closes the wheel. Closing only lowers the
 * animation target; Animate fades the panel and deactivates it once the fade reaches zero.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace CalvoDex;

// Circular element selector (emoji wheel): element icons around a central
// hub, driven by clicks.
internal sealed class ElementSelectorUi : MonoBehaviour
{
    /// <summary>
    /// WheelRadius is the distance from the wheel centre to each button centre; with ButtonSize 116
    /// the panel in TryBuild comes out 440 units square.
    /// </summary>
    private const float WheelRadius = 132f;
    private const float ButtonSize = 116f;
    private const float HubSize = 132f;
    // animation speed, per second
    private const float AnimSpeed = 6f;

    // true while the wheel is open
    internal static bool IsMenuVisible { get; private set; }

    /// <summary>
    /// One slot per registry entry, filled by index in CreateButton; the slots stay null if
    /// TryBuild stops before the buttons are made.
    /// </summary>
    private readonly Image[] _icons = new Image[ElementRegistry.All.Length];
    private readonly TextMeshProUGUI[] _labels = new TextMeshProUGUI[ElementRegistry.All.Length];

    private GameObject _panel;
    private RectTransform _panelRect;
    private CanvasGroup _group;
    private TextMeshProUGUI _hubLabel;
    private Image _hub;
    private bool _built;
    private bool _open;
    /// <summary>
    /// _anim is the current progress and _animTarget where it is heading. Reopening partway through
    /// a close keeps the partial _anim, so the motion reverses from there.
    /// </summary>
    private float _anim;       // 0 = closed, 1 = open
    private float _animTarget;
    /// <summary>
    /// The element last drawn by RefreshVisuals; Update compares it with Current to catch changes
    /// made outside the wheel.
    /// </summary>
    private Element _lastRendered;

    private void Update()
    {
        if (CalvoDexPlugin.IsHeadless)
        {
            return;
        }

        try
        {
            if (!_built)
            {
                // Building waits until a local player exists, and the frame that builds returns
                // before any animation runs.
                if (Player.m_localPlayer == null)
                {
                    return; // wait until actually playing
                }
                TryBuild();
                return;
            }

            // Animate runs before the player check, so a wheel that is closing when the player
            // goes away still finishes fading and gets deactivated.
            Animate();

            if (Player.m_localPlayer == null)
            {
                if (_open)
                {
                    SetVisible(false);
                }
                return;
            }

            // the element can change from elsewhere : keep the hub in sync
            if (_lastRendered != ElementRegistry.Current)
            {
                RefreshVisuals();
            }

            // The menu key is ignored while a text input box is showing, so typing that key into a
            // text field does not toggle the wheel.
            if (!TextInput.IsVisible() && CalvoDexPlugin.IsMenuKeyDown())
            {
                SetVisible(!_open);
            }
        }
        catch (Exception e)
        {
            CalvoDexPlugin.Log.LogError("ElementSelectorUi.Update failed: " + e);
        }
    }

    private void TryBuild()
    {
        // Marked as built before anything else, so a missing font disables the wheel for the
        // session instead of retrying and warning every frame.
        _built = true;

        TMP_FontAsset font = ResolveFont();
        if (font == null)
        {
            CalvoDexPlugin.Log.LogWarning("Element menu: no TextMeshPro font found, UI disabled.");
            return;
        }

        var canvasObj = new GameObject("Obdator_ElementMenu");
        DontDestroyOnLoad(canvasObj);
        var canvas = canvasObj.AddComponent<Canvas>();
        canvas.renderMode = RenderMode.ScreenSpaceOverlay;
        // Sorting order 30000 draws this canvas above overlay canvases with a lower order. The
        // scaler sizes everything against 1920x1080 and weighs width and height equally.
        canvas.sortingOrder = 30000;
        var scaler = canvasObj.AddComponent<CanvasScaler>();
        scaler.uiScaleMode = CanvasScaler.ScaleMode.ScaleWithScreenSize;
        scaler.referenceResolution = new Vector2(1920f, 1080f);
        scaler.matchWidthOrHeight = 0.5f;
        canvasObj.AddComponent<GraphicRaycaster>();

        EnsureEventSystem();

        // Leaves room for the ring of buttons plus a 30-unit margin: (132 + 58 + 30) * 2 = 440.
        float panelSize = (WheelRadius + ButtonSize / 2f + 30f) * 2f;

        _panel = new GameObject("Wheel", typeof(RectTransform));
        _panel.transform.SetParent(canvasObj.transform, false);
        _panelRect = (RectTransform)_panel.transform;
        _panelRect.anchorMin = new Vector2(0.5f, 0.5f);
        _panelRect.anchorMax = new Vector2(0.5f, 0.5f);
        _panelRect.pivot = new Vector2(0.5f, 0.5f);
        _panelRect.anchoredPosition = Vector2.zero;
        _panelRect.sizeDelta = new Vector2(panelSize, panelSize);
        _group = _panel.AddComponent<CanvasGroup>();

        CreateHub(font);
        for (int i = 0; i < ElementRegistry.All.Length; i++)
        {
            CreateButton(font, i);
        }

        RefreshVisuals();
        // The wheel starts hidden: this only sets the target to 0, and because _anim is already 0,
        // the next Animate call finds it at rest and deactivates the panel.
        SetVisible(false);
    }

    // central disc showing the selected element's name
    private void CreateHub(TMP_FontAsset font)
    {
        _hub = CreateDisc(_panel.transform, "Hub", ElementIcons.Hub(), HubSize);
        // The hub takes no raycasts, so clicks over it never reach it.
        _hub.raycastTarget = false;

        // "Classe" is only a placeholder; RefreshVisuals replaces it with the selected element's
        // name.
        _hubLabel = CreateText(_panel.transform, font, "Classe", 24f, TextAlignmentOptions.Center);
        var rt = _hubLabel.rectTransform;
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(HubSize, 40f);
        rt.anchoredPosition = Vector2.zero;
    }

    // first element pointing straight up, then clockwise
    private void CreateButton(TMP_FontAsset font, int index)
    {
        var def = ElementRegistry.All[index];
        int n = ElementRegistry.All.Length;
        // With five elements each step is 72 degrees. Index 0 sits at 90 degrees (top) and index 1
        // at 18 degrees, so dir is about (0.95, 0.31) and that button lands near (125.5, 40.8)
        // from the centre.
        float angleDeg = 90f - index * (360f / n);
        float rad = angleDeg * Mathf.Deg2Rad;
        var dir = new Vector2(Mathf.Cos(rad), Mathf.Sin(rad));

        var btnObj = new GameObject("Element_" + def.Id, typeof(RectTransform));
        btnObj.transform.SetParent(_panel.transform, false);
        var rt = (RectTransform)btnObj.transform;
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(ButtonSize, ButtonSize);
        rt.anchoredPosition = dir * WheelRadius;

        // element disc with its white glyph
        var img = btnObj.AddComponent<Image>();
        img.sprite = ElementIcons.Get(def.Id);
        img.raycastTarget = true;

        var button = btnObj.AddComponent<Button>();
        button.targetGraphic = img;
        // Copies the id into a local so the listener selects this button's own element.
        Element captured = def.Id;
        button.onClick.AddListener(() => Select(captured));

        // name sits just outside the stone, away from the hub
        var label = CreateText(btnObj.transform, font, def.Name, 20f, TextAlignmentOptions.Center);
        var lrt = label.rectTransform;
        lrt.anchorMin = new Vector2(0.5f, 0.5f);
        lrt.anchorMax = new Vector2(0.5f, 0.5f);
        lrt.pivot = new Vector2(0.5f, 0.5f);
        lrt.sizeDelta = new Vector2(ButtonSize + 104f, 26f);
        // Pushed along the same direction as the button, 70 units from its centre, which is 12
        // past the disc's 58-unit radius, so each label sits on the side of its disc away from the
        // hub.
        lrt.anchoredPosition = dir * (ButtonSize / 2f + 12f);

        _icons[index] = img;
        _labels[index] = label;
    }

    private static Image CreateDisc(Transform parent, string name, Sprite sprite, float size)
    {
        var obj = new GameObject(name, typeof(RectTransform));
        obj.transform.SetParent(parent, false);
        var rt = (RectTransform)obj.transform;
        rt.anchorMin = new Vector2(0.5f, 0.5f);
        rt.anchorMax = new Vector2(0.5f, 0.5f);
        rt.pivot = new Vector2(0.5f, 0.5f);
        rt.sizeDelta = new Vector2(size, size);
        rt.anchoredPosition = Vector2.zero;
        var img = obj.AddComponent<Image>();
        img.sprite = sprite;
        return img;
    }

    private static TextMeshProUGUI CreateText(Transform parent, TMP_FontAsset font, string text, float size, TextAlignmentOptions align)
    {
        var obj = new GameObject("Text", typeof(RectTransform));
        obj.transform.SetParent(parent, false);
        var tmp = obj.AddComponent<TextMeshProUGUI>();
        tmp.font = font;
        tmp.fontSize = size;
        tmp.text = text;
        tmp.alignment = align;
        tmp.color = Color.white;
        // Text takes no raycasts, so labels laid over buttons don't block their clicks.
        tmp.raycastTarget = false;
        return tmp;
    }

    private void Select(Element element)
    {
        // Re-selecting the current element skips the write and the config save, but still
        // refreshes and closes the wheel.
        if (element != ElementRegistry.Current)
        {
            ElementRegistry.Current = element;
            try
            {
                // Stores the display name, which ElementRegistry.Parse can map back to the same
                // element.
                CalvoDexPlugin.SelectedElement.Value = ElementRegistry.Get(element).Name;
            }
            catch (Exception e)
            {
                // A failed save is only logged; Current has already changed, so the selection
                // still holds for this session.
                CalvoDexPlugin.Log.LogError("Element menu: could not persist selection: " + e);
            }
        }
        RefreshVisuals();
        SetVisible(false);
    }

    private void RefreshVisuals()
    {
        // Recording the element first stops Update from repainting again on the next frame.
        _lastRendered = ElementRegistry.Current;
        Color selColor = new Color(1f, 1f, 1f, 1f);
        Color idlColor = new Color(1f, 1f, 1f, 0.6f);
        Color selText = Color.white;
        Color idlText = new Color(0.75f, 0.75f, 0.75f, 1f);

        for (int i = 0; i < _icons.Length; i++)
        {
            bool selected = ElementRegistry.All[i].Id == ElementRegistry.Current;
            // These checks cover a build that stopped for lack of a font, when no images or labels
            // exist.
            if (_icons[i] != null)
            {
                // Image.color multiplies the sprite, so idle discs draw at 60% alpha and the
                // selected one at full alpha.
                _icons[i].color = selected ? selColor : idlColor;
                // selection feedback is a gentle scale-up
                _icons[i].rectTransform.localScale = Vector3.one * (selected ? 1.12f : 1f);
            }
            if (_labels[i] != null)
            {
                _labels[i].color = selected ? selText : idlText;
            }
        }

        if (_hubLabel != null)
        {
            _hubLabel.text = ElementRegistry.Get(ElementRegistry.Current).Name;
        }
        if (_hub != null)
        {
            // tiny tint of the hub disc in the element hue
            _hub.color = Color.Lerp(Color.white, ElementRegistry.Get(ElementRegistry.Current).Tint, 0.35f);
        }
    }

    private void SetVisible(bool visible)
    {
        // Without a panel, as when no font was found, opening and closing do nothing.
        if (_panel == null)
        {
            return;
        }
        _open = visible;
        IsMenuVisible = visible;
        _animTarget = visible ? 1f : 0f;
        // Opening reactivates the panel and applies the current pose at once. Closing leaves the
        // panel active so Animate can fade it and then deactivate it.
        if (visible)
        {
            if (_panel != null && !_panel.activeSelf)
            {
                _panel.SetActive(true);
            }
            if (_anim <= 0f)
            {
                _anim = 0.0001f; // a non-zero value guarantees the first frame is drawn
            }
            ApplyAnim(_anim);
            RefreshVisuals();
        }
    }

    // eased scale + fade, plus a small tilt that unwinds while opening;
    // buttons stay live during the animation
    private void Animate()
    {
        // Once at the target nothing moves; a closed target also deactivates the panel, which is
        // how the initial hidden state takes effect.
        if (Mathf.Approximately(_anim, _animTarget))
        {
            if (_animTarget <= 0f)
            {
                Deactivate();
            }
            return;
        }

        // Unscaled time keeps the animation moving when the game's time scale is zero; at 6 per
        // second a full open or close takes about 0.17 s.
        _anim = Mathf.MoveTowards(_anim, _animTarget, Time.unscaledDeltaTime * AnimSpeed);
        ApplyAnim(_anim);
        if (_anim <= 0f)
        {
            Deactivate();
        }
    }

    private void ApplyAnim(float t)
    {
        // Example: t = 0.5 gives eased 0.5, so alpha 0.5, scale 0.86 and a tilt of -4 degrees; at
        // t = 1 the panel is opaque, full size and upright.
        float eased = t * t * (3f - 2f * t); // smoothstep
        if (_group != null)
        {
            _group.alpha = eased;
        }
        if (_panelRect != null)
        {
            _panelRect.localScale = Vector3.one * (0.72f + 0.28f * eased);
            _panelRect.localRotation = Quaternion.Euler(0f, 0f, -8f * (1f - eased));
        }
    }

    private void Deactivate()
    {
        if (_panel != null && _panel.activeSelf)
        {
            _panel.SetActive(false);
        }
    }

    private static void EnsureEventSystem()
    {
        // Buttons need an EventSystem to receive clicks. An existing one is reused; otherwise a
        // persistent one with a StandaloneInputModule is created.
        if (EventSystem.current != null || FindFirstObjectByType<EventSystem>() != null)
        {
            return;
        }
        var obj = new GameObject("Obdator_EventSystem");
        DontDestroyOnLoad(obj);
        obj.AddComponent<EventSystem>();
        obj.AddComponent<StandaloneInputModule>();
    }

    private static TMP_FontAsset ResolveFont()
    {
        if (TMP_Settings.defaultFontAsset != null)
        {
            return TMP_Settings.defaultFontAsset;
        }

        // Falls back to the font of the first loaded TextMeshProUGUI that has one, inactive
        // objects included; a null result makes TryBuild disable the menu.
        var allTexts = Resources.FindObjectsOfTypeAll<TextMeshProUGUI>();
        for (int i = 0; i < allTexts.Length; i++)
        {
            var t = allTexts[i];
            if (t != null && t.font != null)
            {
                return t.font;
            }
        }
        return null;
    }
}
