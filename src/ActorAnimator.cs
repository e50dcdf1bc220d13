// The game's own ActorAnimator, re-created from its callers in src/ (not the original source).
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Plays a cutscene actor's expressions (looping states) and gestures (played once).
/// </summary>
public class ActorAnimator : MonoBehaviour
{
    public void Play(string stateName)
    {
        throw new NotImplementedException();
    }

    public IEnumerator PlayOnce(string gestureName)
    {
        throw new NotImplementedException();
    }
}
