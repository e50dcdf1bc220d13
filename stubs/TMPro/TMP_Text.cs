// Stand-in for TextMesh Pro's TMPro.TMP_Text and TextMeshProUGUI (plain re-implementation for the host; not TextMesh Pro's code).
// Data only: the text and its settings are kept, nothing is laid out or drawn.
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] string m_text = string.Empty;
        [SerializeField] float m_fontSize = 36f;
        [SerializeField] bool m_isRightToLeft;

        public virtual string text { get => m_text; set => m_text = value ?? string.Empty; }
        public float fontSize { get => m_fontSize; set => m_fontSize = value; }
        public bool isRightToLeftText { get => m_isRightToLeft; set => m_isRightToLeft = value; }
    }

    public class TextMeshProUGUI : TMP_Text { }
}
