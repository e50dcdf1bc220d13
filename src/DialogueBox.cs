/*
 * Runs the cutscene dialogue panel. A caller shows it for an actor and plays each line through
 * DisplayDialogue, which hands the localised text to the Typer and waits until typing stops. It
 * then calls HandlePlayerInput, which waits for a press and, on the last line of a question
 * action, shows two answer buttons and sets the action's next event. Input arrives through
 * OnPlayerInput, which can cut typing short when skippable and otherwise records one value that
 * WaitForPlayerInput polls each frame. Typing sounds come from the Typer's per-character event and
 * depend on the current actor.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

public class DialogueBox : MonoBehaviour
{
    public bool dialogueIsSkippable = false;

    /// <summary>
    /// Read once in Awake from an ArabicTextWizard, if one is present, and passed to
    /// GameManager.GetString for each line.
    /// </summary>
    bool rtl = false;

    [Header("Sound")]
    [DarkTonic.MasterAudio.SoundGroup]
    public string button;

    [DarkTonic.MasterAudio.SoundGroup]
    public string talkMother;

    [DarkTonic.MasterAudio.SoundGroup]
    public string talkLastMother;

    [DarkTonic.MasterAudio.SoundGroup]
    public string talkRogue;

    [DarkTonic.MasterAudio.SoundGroup]
    public string talkLastRogue;

    /// <summary>
    /// The typing sound plays on one character in every charSkipCount. From a zero counter, a value
    /// of 3 plays it on the 1st, 4th and 7th characters, since the counter is set back to 3 after
    /// each sound.
    /// </summary>
    public int charSkipCount = 1;
    int charSkipCounter = 0;

    Cutscene.ActorId currentActor = Cutscene.ActorId.Mother;

    /// <summary>
    /// Set only by SetVisible; while false, OnPlayerInput drops every press.
    /// </summary>
    bool active = false;
    bool playerDismissedTyper = false;
    /// <summary>
    /// Set while the question buttons are up, so a value of 0 is refused until DisplayDialogue
    /// clears it for the next line.
    /// </summary>
    bool ignoreFullscreenButton = false;
    TMPro.TextMeshProUGUI text;
    Typer typer;
    UnityEngine.UI.Text buttonText;
    UnityEngine.UI.Button button1;
    UnityEngine.UI.Button button2;

    float typingStarted = 0f;

    public FeedbackPulse panelTypingFeedback;
    public FeedbackPulse panelInputFeedback;

    /// <summary>
    /// Seconds of real time. A skip press sooner than the first value after a line starts is
    /// dropped. After a line finishes typing on its own, the coroutine waits the second value
    /// before input is awaited.
    /// </summary>
    public float ignoreInputAfterTypingStarts = 0.05f;
    public float ignoreInputAfterTypingFinishes = 0.25f;

    void Awake()
    {
        text = transform.Find("Text").GetComponent<TMPro.TextMeshProUGUI>();
        typer = text.GetComponent<Typer>();

        buttonText = transform.Find("ButtonText").GetComponent<UnityEngine.UI.Text>();
        button1 = transform.Find("Button1").GetComponent<UnityEngine.UI.Button>();
        button2 = transform.Find("Button2").GetComponent<UnityEngine.UI.Button>();

        typer.newCharEvent += OnNewChar;

        ArabicTextWizard w = GetComponent<ArabicTextWizard>();
        if(w)
        {
            rtl = w.enableRTL;    
        }

        Reset();
        // Starts hidden and inactive, so no press counts until Show.
        SetVisible(false);
    }

    public IEnumerator Show(Cutscene.ActorId actor)
    {
        // A hard reset restores the Typer's default speed before the first line of this
        // appearance.
        typer.ResetTyper();
        SetVisible(true);

        currentActor = actor;

        yield return null;
    }

    public IEnumerator DisplayDialogue(Cutscene.DialogueElement line)
    {
        Reset();
        ignoreFullscreenButton = false;

        playerDismissedTyper = false;
        typer.StartTyper(GameManager.GetString(line.key, rtl), line.speed);
        // The realtime stamp lets OnPlayerInput reject a skip that lands in the first
        // ignoreInputAfterTypingStarts seconds.
        typingStarted = Time.realtimeSinceStartup;

        // The Typer clears active both when its fade finishes and when a skip calls StopTyper, so
        // this loop ends in either case.
        while(typer.active)
        {
            yield return null;
        }

        // The closing sound for the actor plays once, whichever way typing ended.
        PlaySoundTyping(true);

        if(playerDismissedTyper)
        {
            panelInputFeedback.Pulse();
        }
        else
        {
            panelTypingFeedback.Pulse();
            yield return new WaitForSecondsRealtime(ignoreInputAfterTypingFinishes);
        }
    }

    public IEnumerator HandlePlayerInput(Cutscene.Action action, Cutscene.DialogueElement line)
    {
        // Buttons appear only when this line is the final element of the action's list and the
        // action is a question; any other line just waits for an accepted press.
        if(line == action.actions[action.actions.Count-1] && action is Cutscene.ActionQuestion)
        {
            yield return StartCoroutine(DisplayQuestionButtons(action as Cutscene.ActionQuestion));

            yield return StartCoroutine(WaitForPlayerInput());

            Cutscene.ActionQuestion q = action as Cutscene.ActionQuestion;
            // Input 1 selects button1Next; any other value, such as 2, selects button2Next.
            action.nextEvent = playerInput != 1 ? q.button2Next : q.button1Next;
            Reset();
        }
        else
        {
            yield return StartCoroutine(WaitForPlayerInput());
            Reset();
        }
    }

    IEnumerator DisplayQuestionButtons(Cutscene.ActionQuestion question)
    {
        button1.gameObject.SetActive(true);
        button2.gameObject.SetActive(true);
        button1.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = GameManager.GetString(question.button1Key, true);
        button2.transform.Find("Text").GetComponent<UnityEngine.UI.Text>().text = GameManager.GetString(question.button2Key, true);
        // From here a value of 0 no longer answers, and the canvas group is made interactive so
        // the buttons can be clicked.
        ignoreFullscreenButton = true;

        GetComponent<CanvasGroup>().interactable = true;
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        yield break;
    }


    int playerInput = -1;

    IEnumerator WaitForPlayerInput()
    {
        // Cleared before polling, so a press recorded earlier cannot answer this wait.
        playerInput = -1;

        while(playerInput < 0)
        {
            yield return null;
        }

        panelInputFeedback.Pulse();
        DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(button);
    }

    public void OnPlayerInput(int value)
    {
        if(!active)
        {
            return;
        }

        // While a skippable line is still typing, a press finishes the line instead of being
        // recorded as input.
        if(dialogueIsSkippable && typer.active)
        {
            // A press just after the line starts typing is ignored.
            if(Time.realtimeSinceStartup - typingStarted < ignoreInputAfterTypingStarts)
            {
                return;
            }
            typer.StopTyper();
            // Tells DisplayDialogue to pulse the input feedback and skip the post-typing wait.
            playerDismissedTyper = true;
        }
        else if(playerInput < 0)
        {
            if(value == 0 && ignoreFullscreenButton)
            {
                return;
            }

            playerInput = value;
        }
    }

    public IEnumerator Hide()
    {
        SetVisible(false);
        yield return null;
    }

    void SetVisible(bool visible)
    {
        active = visible;
        // Visibility is set by alpha only; interactivity is left to Reset and
        // DisplayQuestionButtons.
        GetComponent<CanvasGroup>().alpha = active ? 1f : 0f;

        Reset();
    }

    void Reset()
    {
        buttonText.enabled = false;
        button1.gameObject.SetActive(false);
        button2.gameObject.SetActive(false);
        GetComponent<CanvasGroup>().interactable = false;
        GetComponent<CanvasGroup>().blocksRaycasts = false;
        // A soft reset keeps the speed chosen for the current line while clearing text and fades.
        typer.ResetTyper(true);
        playerInput = -1;
    }

    void OnNewChar()
    {
        charSkipCounter--;

        if(charSkipCounter <= 0)
        {
            PlaySoundTyping();
            charSkipCounter = charSkipCount;
        }
    }

    void PlaySoundTyping(bool last = false)
    {
        // Actors other than Mother and Rogue get no typing sound.
        if(currentActor == Cutscene.ActorId.Mother)
        {
            if(last)
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(talkLastMother);
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(talkMother);
            }
        }
        else if(currentActor == Cutscene.ActorId.Rogue)
        {
            if(last)
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(talkLastRogue);
            }
            else
            {
                DarkTonic.MasterAudio.MasterAudio.PlaySoundAndForget(talkRogue);
            }
        }
    }
}
