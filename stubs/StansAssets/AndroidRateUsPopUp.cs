// Stand-in for Stan's Assets Android Native AndroidRateUsPopUp / AndroidDialogResult (plain re-implementation for the host; not the vendor's code).
using System;
using UnityEngine;

public enum AndroidDialogResult { RATED, REMIND, DECLINED }

// Shows nothing. It answers only once a test sets StandIn.GameServices.RateUsAnswer (checked each
// frame); until then it stays open with no callback.
public class AndroidRateUsPopUp : MonoBehaviour
{
    public event Action<AndroidDialogResult> ActionComplete;

    public string title, message, url, yes, later, no;

    public static AndroidRateUsPopUp Create(string title, string message, string url, string yes, string later, string no)
    {
        Debug.Log("GameServices: Android rate-us popup \"" + title + "\" for " + url + " (nothing shown)");
        var go = new GameObject("AndroidRateUsPopUp");
        DontDestroyOnLoad(go);
        var popup = go.AddComponent<AndroidRateUsPopUp>();
        popup.title = title;
        popup.message = message;
        popup.url = url;
        popup.yes = yes;
        popup.later = later;
        popup.no = no;
        return popup;
    }

    void Update()
    {
        var answer = StandIn.GameServices.RateUsAnswer;
        if (answer == null) return;
        Debug.Log("GameServices: Android rate-us popup answered " + answer.Value);
        ActionComplete?.Invoke(answer.Value);
        Destroy(gameObject);
    }
}
