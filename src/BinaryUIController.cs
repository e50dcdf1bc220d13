// The game's own BinaryUIController, re-created from its callers in src/ (not the original source).
using System.Collections;
using TMPro;
using UnityEngine;

// The binary quiz screen ("BinaryUI" view). Each Mode is a quiz of logic-gate questions on bits;
// the player answers each with 0 or 1 (Answer, from the two bit buttons). A wrong answer starts the
// quiz over; Leave (the quit button, shown only for the map's rogue hacks, whose callers read the
// bit afterwards) gives up. Solving the quiz sets the Mode's bit in the story's
// quizCompletion, which has one bit per Mode value.
public class BinaryUIController : MonoBehaviour
{
    // Values are used as ints: 1 to 3 are the story quizzes, rogue hacks use _RogueMode + 3, and
    // the escape level's hack uses 9.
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

    public TextMeshProUGUI question;
    public TextMeshProUGUI progress;
    public FeedbackPulse wrongFeedback;
    public GameObject quitButton;

    // Per Mode value. NOT applies to the bit after it; the other gates run left to right.
    static readonly string[][] quizzes =
    {
        new string[0],
        new[] { "1 AND 1", "1 XOR 1", "0 AND 1", "0 XOR 1" },
        new[] { "NOT 1", "NOT NOT 1", "NOT 0 AND 1", "NOT 1 XOR NOT 0" },
        new[] { "0 OR 0 OR 1", "0 OR 0 OR 0", "NOT 1 OR 0 OR 0", "1 OR NOT 1 OR 0" },
        new[] { "1 XOR 0 XOR 1", "NOT 0 AND 1", "0 OR NOT 1" },
        new[] { "1 AND 1 AND 0", "NOT 1 XOR 1", "1 XOR 1 XOR 1" },
        new[] { "0 XOR 0 XOR 1", "NOT 0 AND NOT 0", "0 OR 0 OR NOT 1" },
        new[] { "1 AND NOT 1", "1 XOR 0 XOR 0", "NOT 0 OR 0" },
        new[] { "NOT 1 AND NOT 0", "0 XOR 1 XOR 1", "1 OR 0 OR 0" },
        new[] { "1 XOR 1", "NOT 0 XOR 0", "1 AND 1 AND NOT 0", "0 OR NOT 0" },
    };

    bool running;
    bool left;
    int answer = -1;

    public IEnumerator RunScreen(Mode mode)
    {
        string[] quiz = quizzes[(int)mode];
        running = true;
        left = false;
        quitButton.SetActive(mode >= Mode.Hack1 && mode <= Mode.Hack5);
        int step = 0;
        while (step < quiz.Length && !left)
        {
            question.text = quiz[step] + " = ?";
            progress.text = (step + 1) + " / " + quiz.Length;
            answer = -1;
            while (answer < 0 && !left) yield return null;
            if (left) break;
            if (answer == Evaluate(quiz[step])) step++;
            else
            {
                step = 0;
                wrongFeedback.Pulse();
            }
        }
        running = false;
        if (left) yield break;

        StoryManager.StoryInfo info = StoryManager.instance.GetStoryInfo();
        info.quizCompletion.Set((int)mode, true);
        PlayerData.instance.SetStoryData(info);
    }

    public void Answer(int bit)
    {
        if (running) answer = bit;
    }

    public void Leave()
    {
        if (running) left = true;
    }

    static int Evaluate(string expression)
    {
        int result = 0;
        string gate = "OR";
        bool not = false;
        foreach (string word in expression.Split(' '))
        {
            if (word == "NOT") not = !not;
            else if (word == "0" || word == "1")
            {
                int bit = (word == "1") != not ? 1 : 0;
                not = false;
                result = gate == "AND" ? result & bit : gate == "XOR" ? result ^ bit : result | bit;
            }
            else gate = word;
        }
        return result;
    }
}
