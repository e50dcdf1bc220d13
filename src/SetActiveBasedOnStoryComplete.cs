/*
 * Activates one list of objects and deactivates the other, depending on whether StoryManager
 * reports the story completed. Nothing changes if no StoryManager instance exists.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class SetActiveBasedOnStoryComplete : MonoBehaviour
{
    public List<GameObject> activeIfIncomplete;
    public List<GameObject> activeIfComplete;

    public bool checkOnStart;
    public bool checkOnEnabled = true;

    // Use this for initialization
    void Start()
    {
        if (checkOnStart) Refresh();
    }

    private void OnEnable()
    {
        // Refresh runs one frame after enabling, so state changes made in the same frame are
        // picked up.
        if (checkOnEnabled) StartCoroutine(RefreshInOneFrame());
    }

    private void Refresh () {
        if (StoryManager.instance == null) return;
        var complete = StoryManager.instance.IsStoryCompleted();
        
        foreach (var go in activeIfIncomplete)
        {
            go.SetActive(!complete);
        }

        // An object in both lists ends up active only when complete, because this list is applied
        // second.
        foreach (var go in activeIfComplete)
        {
            go.SetActive(complete);
        }
    }

    IEnumerator RefreshInOneFrame()
    {
        yield return null;
        Refresh();
    }
}
