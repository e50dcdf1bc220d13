// The game's own ActorAnimator, re-created from its callers in src/ (not the original source).
using System.Collections;
using UnityEngine;

// Plays a cutscene actor's expression (a looping state, kept until the next one) and its gestures
// (played once over gestureTime of real time, as cutscenes run with time stopped). Draws nothing:
// state is what an animator would show.
public class ActorAnimator : MonoBehaviour
{
    public float gestureTime = 0.5f;

    public string state { get; private set; }

    public void Play(string stateName)
    {
        state = stateName;
    }

    public IEnumerator PlayOnce(string gestureName)
    {
        yield return new WaitForSecondsRealtime(gestureTime);
    }
}
