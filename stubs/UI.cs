// Stand-in for Unity's UI, TextMeshPro and URP 2D light components (UnityEngine.UI.Image,
// TMPro.TMP_Text, UnityEngine.Rendering.Universal.Light2D): nothing is drawn, each keeps its state.
namespace UnityEngine.UI
{
    /// <summary>
    /// A UI picture with a fill amount.
    /// </summary>
    public class Image : MonoBehaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1f;
        public RectTransform rectTransform => transform as RectTransform;
    }
}

namespace TMPro
{
    /// <summary>
    /// A text element.
    /// </summary>
    public class TMP_Text : UnityEngine.MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    /// <summary>
    /// A text element on a UI canvas.
    /// </summary>
    public class TextMeshProUGUI : TMP_Text
    {
    }
}

namespace UnityEngine.Rendering.Universal
{
    /// <summary>
    /// A 2D point light.
    /// </summary>
    public class Light2D : Behaviour
    {
        public Color color { get; set; } = new Color(1f, 1f, 1f, 1f);
        public float intensity { get; set; } = 1f;
        public float pointLightInnerRadius { get; set; }
        public float pointLightOuterRadius { get; set; } = 1f;
    }
}
