// Stand-in for Unity UI (Graphic, Image, Outline, CanvasScaler, VerticalLayoutGroup) and TextMeshPro (TMP_Text):
// components that hold what a UI shows, for the host to print. VerticalLayoutGroup stacks its active children from
// the top, as Unity's layout pass does.
namespace UnityEngine.EventSystems
{
    public class UIBehaviour : MonoBehaviour { }
}

namespace UnityEngine.UI
{
    public class Graphic : EventSystems.UIBehaviour
    {
        public Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Image : Graphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        private float _fillAmount = 1f;
        public Sprite sprite { get; set; }
        public Type type { get; set; }
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class Outline : EventSystems.UIBehaviour
    {
        public Color effectColor { get; set; } = new Color(0f, 0f, 0f, 0.5f);
        public Vector2 effectDistance { get; set; } = new Vector2(1f, -1f);
        public bool useGraphicAlpha { get; set; } = true;
    }

    /// <summary>
    /// Empty here: unlike Unity's, it never changes the canvas scale factor.
    /// </summary>
    public class CanvasScaler : EventSystems.UIBehaviour { }

    public class VerticalLayoutGroup : EventSystems.UIBehaviour
    {
        /// <summary>
        /// Unlike Unity's, there is no padding, spacing or child sizing: active children sit flush
        /// from the top at their own heights.
        /// </summary>
        private void LateUpdate()
        {
            float y = 0f;
            foreach (Transform child in transform.m_children)
            {
                if (!(child is RectTransform rect) || !child.gameObject.activeSelf) continue;
                Rect r = rect.rect;
                rect.anchorMin = rect.anchorMax = new Vector2(0f, 1f);
                rect.anchoredPosition = new Vector2(rect.pivot.x * r.width, -y - (1f - rect.pivot.y) * r.height);
                y += r.height;
            }
        }
    }
}

namespace TMPro
{
    public class TMP_FontAsset : UnityEngine.Object
    {
        public UnityEngine.Texture atlasTexture { get; set; }
    }

    public abstract class TMP_Text : UnityEngine.UI.Graphic
    {
        private string _text = string.Empty;
        public string text { get => _text; set => _text = value ?? string.Empty; }
        public TMP_FontAsset font { get; set; }
        public UnityEngine.Material fontSharedMaterial { get; set; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
