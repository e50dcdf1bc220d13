// The game's own ArabicTextWizard, re-created from its callers in src/ (not the original source).
using UnityEngine;

/// <summary>
/// Per-text setting for right-to-left (Arabic) display.
/// </summary>
public class ArabicTextWizard : MonoBehaviour
{
    public bool enableRTL;
}
