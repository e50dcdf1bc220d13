// The game's own BenchmarkUI, re-created from its callers in src/ (not the original source).
using UnityEngine;
using UnityEngine.UI;

// The screen shown while the render benchmark runs ("optimising graphics"). PrepareVisuals sets its
// text in the current language before the screen is shown.
public class BenchmarkUI : MonoBehaviour
{
    public Text message;

    public void PrepareVisuals()
    {
        message.text = GameManager.GetString("Benchmark_Message", true);
    }
}
