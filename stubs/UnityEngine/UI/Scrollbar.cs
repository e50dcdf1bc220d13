// Stand-in for Unity's UnityEngine.UI.Scrollbar (plain re-implementation for the host; not Unity's code).
namespace UnityEngine.UI
{
    public class Scrollbar : Selectable
    {
        [SerializeField] float m_Value;

        public float value { get => m_Value; set => m_Value = Mathf.Clamp01(value); }
    }
}
