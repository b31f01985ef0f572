// Plain stand-in for the Unity engine (not Unity's code): canvases and UI widgets, as state; toggles, sliders and fields raise their events.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine
{
    public class Canvas : Behaviour
    {
        public float scaleFactor = 1f;
        public int sortingOrder;
        public string sortingLayerName = "Default";

        public bool isRootCanvas
        {
            get { Transform p = transform.parent; return p == null || p.GetComponentInParent<Canvas>() == null; }
        }

        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null) root = c;
                }
                return root;
            }
        }
    }

    public class CanvasGroup : Behaviour
    {
        public float alpha = 1f;
        public bool interactable = true;
        public bool ignoreParentGroups;
    }
}

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        public Color color = Color.white;

        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
    }

    public abstract class MaskableGraphic : Graphic
    {
    }

    public class Text : MaskableGraphic
    {
        string m_Text = "";
        public int fontSize = 14;
        public TextAnchor alignment;

        public virtual string text { get { return m_Text; } set { m_Text = value ?? ""; } }
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite;
        public Type type;
    }

    public struct ColorBlock : IEquatable<ColorBlock>
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color pressedColor;
        public Color selectedColor;
        public Color disabledColor;
        public float colorMultiplier;
        public float fadeDuration;

        public static ColorBlock defaultColorBlock
        {
            get
            {
                return new ColorBlock
                {
                    normalColor = new Color(1f, 1f, 1f, 1f),
                    highlightedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
                    pressedColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 1f),
                    selectedColor = new Color(0.9607843f, 0.9607843f, 0.9607843f, 1f),
                    disabledColor = new Color(0.78431374f, 0.78431374f, 0.78431374f, 0.5019608f),
                    colorMultiplier = 1f,
                    fadeDuration = 0.1f
                };
            }
        }

        public bool Equals(ColorBlock o)
        {
            return normalColor == o.normalColor && highlightedColor == o.highlightedColor && pressedColor == o.pressedColor
                && selectedColor == o.selectedColor && disabledColor == o.disabledColor
                && colorMultiplier == o.colorMultiplier && fadeDuration == o.fadeDuration;
        }
        public override bool Equals(object obj) { return obj is ColorBlock && Equals((ColorBlock)obj); }
        public override int GetHashCode() { return normalColor.GetHashCode(); }
        public static bool operator ==(ColorBlock a, ColorBlock b) { return a.Equals(b); }
        public static bool operator !=(ColorBlock a, ColorBlock b) { return !a.Equals(b); }
    }

    public class Selectable : UIBehaviour
    {
        public bool interactable = true;
        public ColorBlock colors = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic;

        public Image image { get { return targetGraphic as Image; } set { targetGraphic = value; } }

        // Interactable, and so are the canvas groups above it.
        public virtual bool IsInteractable()
        {
            if (!interactable) return false;
            for (Transform t = transform; t != null; t = t.parent)
            {
                foreach (CanvasGroup g in t.GetComponents<CanvasGroup>())
                {
                    if (!g.enabled) continue;
                    if (!g.interactable) return false;
                    if (g.ignoreParentGroups) return true;
                }
            }
            return true;
        }

        public virtual void Select()
        {
            if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject);
        }
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        // Listeners belong to this object: a copy starts with none.
        [NonSerialized] ButtonClickedEvent m_OnClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick { get { return m_OnClick; } set { m_OnClick = value; } }

        // A click: onClick, if active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // Any pointer button clicks here, since eventData is never read; Unity's Button reacts
            // only to the left button.
            if (IsActive() && IsInteractable()) m_OnClick.Invoke();
        }
    }

    public class Toggle : Selectable, IPointerClickHandler
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }

        // Listeners belong to this object: a copy starts with none.
        [NonSerialized] public ToggleEvent onValueChanged = new ToggleEvent();

        bool m_IsOn;
        ToggleGroup m_Group;

        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }

        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }

        // Joining a group whose other toggle is on turns that one off when this one is on.
        public ToggleGroup group
        {
            get { return m_Group; }
            set
            {
                m_Group = value;
                if (m_Group != null && m_IsOn && IsActive()) m_Group.NotifyToggleOn(this);
            }
        }

        void Set(bool value, bool sendCallback)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (m_Group != null && m_Group.isActiveAndEnabled && IsActive())
            {
                if (m_IsOn || (!m_Group.AnyTogglesOn() && !m_Group.allowSwitchOff))
                {
                    m_IsOn = true;
                    m_Group.NotifyToggleOn(this, sendCallback);
                }
            }
            // Nothing visual changes here; Unity's Toggle also fades its checkmark graphic in or
            // out when the value changes.
            if (sendCallback) onValueChanged.Invoke(m_IsOn);
        }

        // A click flips it, if active and interactable.
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            // As in Button, eventData is ignored, so every pointer button flips the toggle;
            // Unity's Toggle ignores clicks that are not the left button.
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    public class ToggleGroup : UIBehaviour
    {
        public bool allowSwitchOff;

        // The active toggles whose group is this one.
        IEnumerable<Toggle> Members()
        {
            foreach (Toggle t in FindObjectsOfType<Toggle>())
                if (t.group == this && t.IsActive()) yield return t;
        }

        public void NotifyToggleOn(Toggle toggle) { NotifyToggleOn(toggle, true); }
        /// <summary>
        /// A toggle that is not in this group is accepted here, and every member is still switched
        /// off; Unity's ToggleGroup throws an ArgumentException for it.
        /// </summary>
        public void NotifyToggleOn(Toggle toggle, bool sendCallback)
        {
            foreach (Toggle t in new List<Toggle>(Members()))
            {
                if (t == toggle) continue;
                if (sendCallback) t.isOn = false; else t.SetIsOnWithoutNotify(false);
            }
        }

        public bool AnyTogglesOn()
        {
            foreach (Toggle t in Members()) if (t.isOn) return true;
            return false;
        }

    }

    public class Slider : Selectable
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }

        /// <summary>
        /// These are plain fields, so changing minValue, maxValue or wholeNumbers leaves value as
        /// it is until it is next set; Unity's setters for them clamp and round the current value
        /// at once.
        /// </summary>
        public float minValue;
        public float maxValue = 1f;
        public bool wholeNumbers;

        float m_Value;

        // Listeners belong to this object: a copy starts with none.
        [NonSerialized] SliderEvent m_OnValueChanged = new SliderEvent();
        public SliderEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public float value { get { return m_Value; } set { Set(value, true); } }

        void Set(float input, bool sendCallback)
        {
            float v = Mathf.Clamp(input, Mathf.Min(minValue, maxValue), Mathf.Max(minValue, maxValue));
            if (wholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (sendCallback) m_OnValueChanged.Invoke(v);
        }
    }

    public class InputField : Selectable
    {
        [Serializable] public class OnChangeEvent : UnityEvent<string> { }

        public int characterLimit;
        public Text textComponent;
        public Graphic placeholder;

        string m_Text = "";

        // Listeners belong to this object: a copy starts with none.
        [NonSerialized] OnChangeEvent m_OnValueChanged = new OnChangeEvent();
        public OnChangeEvent onValueChanged { get { return m_OnValueChanged; } set { m_OnValueChanged = value; } }

        public string text { get { return m_Text; } set { SetText(value, true); } }

        /// <summary>
        /// Newlines and tabs are kept, and placeholder is never shown or hidden; Unity's InputField
        /// is single-line by default, strips them, and shows its placeholder only while the text is
        /// empty.
        /// </summary>
        void SetText(string value, bool sendCallback)
        {
            value = value ?? "";
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = value;
            if (sendCallback) m_OnValueChanged.Invoke(value);
        }
    }
}
