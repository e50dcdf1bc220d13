/*
 * Passes URL to Application.OpenURL when Open is called and URL is not null.
 */
using UnityEngine;

public class OpenURL: MonoBehaviour
{
    public string URL;

    public void Open () {
        if (URL != null) Application.OpenURL (URL);
    }
}
