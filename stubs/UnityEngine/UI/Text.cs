// Stand-in for Unity's UnityEngine.UI.Text (plain re-implementation for the host; not Unity's code).
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        [SerializeField] string m_Text = string.Empty;

        public virtual string text { get => m_Text; set => m_Text = value ?? string.Empty; }
    }
}
