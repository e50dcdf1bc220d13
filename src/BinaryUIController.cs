// The game's own BinaryUIController, re-created from its callers in src/ (not the original source).
using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// The binary quiz screen ("BinaryUI" view). One quiz per Mode; StoryInfo.quizCompletion has one
/// bit per Mode value.
/// </summary>
public class BinaryUIController : MonoBehaviour
{
    /// <summary>
    /// Values are used as ints: 1 to 3 are the story quizzes, rogue hacks use _RogueMode + 3, and
    /// the escape level's hack uses 9.
    /// </summary>
    public enum Mode
    {
        NONE,
        boolQuiz_XOR_AND,
        boolQuiz_MULTI_NOT,
        boolQuiz_MULTI_OR,
        Hack1,
        Hack2,
        Hack3,
        Hack4,
        Hack5,
        EscapeHack
    }

    public IEnumerator RunScreen(Mode mode)
    {
        throw new NotImplementedException();
    }
}
