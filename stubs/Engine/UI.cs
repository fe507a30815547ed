// Stand-in for the engine's UI and text (UnityEngine.UI, UnityEngine.Events, TMPro): components
// that hold the values set on them and draw nothing. Slider and Toggle call their callback when
// their value is changed, as the options menu relies on.
using UnityEngine;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T>(T value);
}

namespace UnityEngine.UI
{
    public class Image : MonoBehaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        public bool raycastTarget = true;
    }

    public class CanvasScaler : MonoBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize }
        public ScaleMode uiScaleMode;
        public Vector2 referenceResolution;
        public float matchWidthOrHeight;
    }

    /// <summary>A labelled slider; setting value clamps it to its range and calls onValueChanged.</summary>
    public class Slider : MonoBehaviour
    {
        public string label;
        public float minValue, maxValue = 1f;
        public UnityAction<float> onValueChanged;
        float current;
        public float value
        {
            get => current;
            set { current = Mathf.Clamp(value, minValue, maxValue); onValueChanged?.Invoke(current); }
        }
        internal void Init(float v) => current = Mathf.Clamp(v, minValue, maxValue);
    }

    /// <summary>A labelled toggle; setting isOn calls onValueChanged.</summary>
    public class Toggle : MonoBehaviour
    {
        public string label;
        public UnityAction<bool> onValueChanged;
        bool on;
        public bool isOn
        {
            get => on;
            set { on = value; onValueChanged?.Invoke(on); }
        }
        internal void Init(bool v) => on = v;
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { Left, Center, Right }
    public enum FontStyles { Normal, Bold }

    public class TMP_FontAsset : Object { }

    public class TMP_Text : MonoBehaviour
    {
        public TMP_FontAsset font;
        public string text = "";
        public float fontSize = 36f, outlineWidth, characterSpacing;
        public Color color = Color.white;
        public Color32 outlineColor;
        public TextAlignmentOptions alignment;
        public FontStyles fontStyle;
        public bool enableWordWrapping = true, raycastTarget = true;
        public float alpha { get => color.a; set => color.a = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TextMeshPro : TMP_Text
    {
        public int sortingLayerID, sortingOrder;
    }
}
