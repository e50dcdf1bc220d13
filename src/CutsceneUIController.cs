/*
 * Plays a Cutscene. It first broadcasts the start, registers the persistent "CutsceneUI" view and
 * fades the background in. It then spawns actors from prefabs, walks the event chain, moves actors
 * out, destroys them, and fades and unregisters before broadcasting the finish. Only one cutscene
 * runs at a time, guarded by the active flag. The actors list stays parallel to setup.actors, so
 * Action.actor and the end sequence can index it by position. When dialogue is disabled, delays
 * and actions are skipped but callbacks still run.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using DarkTonic.MasterAudio;
using CUL.UI;

public class CutsceneUIController : UIViewController
{
    public delegate void Broadcast();
    public static event Broadcast Event_CutsceneUI_CutsceneStarted;
    public static event Broadcast Event_CutsceneUI_CutsceneFinished;

    /// <summary>
    /// True from SetVisible(true) until SetVisible(false). StartCutscene checks it to refuse a
    /// second cutscene.
    /// </summary>
    private bool active;

    private DialogueBox dialogueBox;
    private Transform actorParent;
    /// <summary>
    /// Keyed by child name. ActorMove looks up ActorPos.ToString(), so the anchor children must be
    /// named after the enum members.
    /// </summary>
    private Dictionary<string, Transform> anchors = new Dictionary<string, Transform>();
    /// <summary>
    /// Includes a null entry for each ActorId.None slot, so indexes stay aligned with setup.actors.
    /// </summary>
    private List<GameObject> actors = new List<GameObject>();
    private List<Cutscene.ActorId> currentActors = new List<Cutscene.ActorId>();
    private Dictionary<GameObject, Cutscene.ActorExpression> lastExpression = new Dictionary<GameObject, Cutscene.ActorExpression>();

    [Tooltip("public list of actor prefabs. To align with Cutscene.ActorId")]
    public List<GameObject> actorPrefabsRefs = new List<GameObject>();

    /// <summary>
    /// Requires children named DialogueBox, ActorParent and ActorAnchors. A duplicate anchor name
    /// throws on Add.
    /// </summary>
    void Awake()
    {
        dialogueBox = transform.Find("DialogueBox").GetComponent<DialogueBox>();
        actorParent = transform.Find("ActorParent");

        foreach (Transform t in transform.Find("ActorAnchors").GetChildren())
        {
            anchors.Add(t.name, t);
        }
    }

    public IEnumerator StartCutscene(Cutscene c)
    {
        if (c == null)
        {
            Debug.Log("Can't play a null cutscene");
            yield break;
        }

        if (active)
        {
            Debug.Log("There is already a cutscene in progress.");
            yield break;
        }

        // The skip flag is read once, so changing it mid-cutscene has no effect on this run.
        bool skip = GameManager.instance.disableAllDialogue;

        if (Event_CutsceneUI_CutsceneStarted != null)
        {
            Event_CutsceneUI_CutsceneStarted();
        }

        SetVisible(true);

        // The fade is started but not awaited; setup proceeds alongside it.
        StartCoroutine(HandleBackgroundFade(true));

        yield return StartCoroutine(HandleCutsceneSetup(c));

        // An empty event list plays nothing and goes straight to the end.
        Cutscene.BaseEvent currentEvent = c.events.Count > 0 ? c.events[0] : null;

        while (currentEvent != null)
        {
            if (!skip) yield return new WaitForSecondsRealtime(currentEvent.delayBefore);

            // ActionDialogue and ActionQuestion both derive from Action, so any of the three is
            // passed on as an Action.
            if (currentEvent is Cutscene.Action || currentEvent is Cutscene.ActionDialogue || currentEvent is Cutscene.ActionQuestion)
            {
                if (!skip) yield return StartCoroutine(HandleCutsceneAction(currentEvent as Cutscene.Action));
            }
            else if (currentEvent is Cutscene.Callback)
            {
                // Callbacks run even when skipping, so their side effects always happen.
                yield return StartCoroutine(HandleCutsceneCallback(currentEvent as Cutscene.Callback));
            }
            else
            {
                Debug.Log("Warning: unhandled cutscene event.");
            }

            if (!skip) yield return new WaitForSecondsRealtime(currentEvent.delayAfter);

            if (currentEvent.endAfterThisEvent)
            {
                break;
            }

            // An explicit nextEvent wins. Otherwise the list position of the current event is
            // found. For example, with events [A, B], if A.nextEvent is X, which is not in the
            // list and has no nextEvent, IndexOf returns -1 after X and the cutscene ends.
            if (currentEvent.nextEvent != null)
            {
                currentEvent = currentEvent.nextEvent;
            }
            else
            {
                // IndexOf uses reference equality here, so an event listed twice always continues
                // after its first occurrence.
                int eventIndex = c.events.IndexOf(currentEvent);

                if (eventIndex >= 0 && eventIndex + 1 < c.events.Count)
                {
                    // Get the next event in the list
                    currentEvent = c.events[eventIndex + 1];
                }
                else
                {
                    break;
                }
            }
        }

        StartCoroutine(HandleBackgroundFade(false));

        yield return StartCoroutine(HandleCutsceneEnd(c));

        SetVisible(false);

        if (Event_CutsceneUI_CutsceneFinished != null)
        {
            Event_CutsceneUI_CutsceneFinished();
        }
    }

    /// <summary>
    /// Each setup entry adds one id and one actor slot. A posTransIn entry is snapped there first,
    /// because the zero-time ActorMove completes synchronously inside StartCoroutine, and then
    /// tweens to pos over 0.25 s. Moves are not awaited, but each expression change is.
    /// </summary>
    private IEnumerator HandleCutsceneSetup(Cutscene c)
    {
        currentActors.Clear();

        foreach (var actorInfo in c.setup.actors)
        {
            currentActors.Add(actorInfo.id);

            GameObject actor = null;
            if (actorInfo.id != Cutscene.ActorId.None)
            {
                actor = GameObject.Instantiate(actorPrefabsRefs[(int)actorInfo.id]);

                actor.transform.SetParent(actorParent);
                actor.transform.localScale = Vector3.one;
                actor.transform.localRotation = Quaternion.identity;
            }

            actors.Add(actor);
            
            if (actorInfo.posTransIn != Cutscene.ActorPos.NoChange)
            {
                // Set to initial position
                StartCoroutine(ActorMove(actor, actorInfo.posTransIn, 0f));

                // Go to final position
                StartCoroutine(ActorMove(actor, actorInfo.pos, .25f));
            }
            else
            {
                StartCoroutine(ActorMove(actor, actorInfo.pos, 0f));
            }

            yield return StartCoroutine(ActorSetExpression(actor, actorInfo.expression));
        }
    }

    // These handle one set of actor actions and dialogue at a time.
    private IEnumerator HandleCutsceneAction(Cutscene.Action a)
    {
        bool dialogue = a is Cutscene.ActionDialogue;

        for (int i = 0; i < a.actions.Count; i++)
        {
            Cutscene.ActionElement ae = a.actions[i];
            GameObject actor = null;
            // An out-of-range actor index leaves actor null, which turns moves, gestures and
            // expressions into no-ops. currentActors[a.actor] below still requires a valid index
            // for dialogue.
            if (a.actor < actors.Count)
                actor = actors[a.actor];

            yield return new WaitForSecondsRealtime(ae.delayBefore);

            yield return StartCoroutine(ActorMove(actor, ae.posBefore));

            yield return StartCoroutine(ActorPlayGesture(actor, ae.gestureBefore));

            yield return StartCoroutine(ActorSetExpression(actor, ae.expression));

            // dialogue
            if (dialogue)
            {
                // The box is shown for every line and hidden only after the last line of this
                // action.
                yield return StartCoroutine(dialogueBox.Show(currentActors[a.actor]));
                yield return StartCoroutine(dialogueBox.DisplayDialogue(ae as Cutscene.DialogueElement));
                yield return StartCoroutine(dialogueBox.HandlePlayerInput(a, ae as Cutscene.DialogueElement));

                if (i == a.actions.Count - 1)
                {
                    yield return StartCoroutine(dialogueBox.Hide());
                }
            }

            yield return StartCoroutine(ActorPlayGesture(actor, ae.gestureAfter));

            yield return StartCoroutine(ActorMove(actor, ae.posAfter));

            yield return new WaitForSecondsRealtime(ae.delayAfter);
        }
    }
    /// <summary>
    /// The coroutine runs only on the first visit to this Callback, and a repeat visit logs and
    /// skips it. The action runs on every visit, after the coroutine.
    /// </summary>
    private IEnumerator HandleCutsceneCallback(Cutscene.Callback callback)
    {
        if (callback.callbackCoroutine != null)
        {
            if (!callback.coroutineSpent)
            {
                yield return StartCoroutine(callback.callbackCoroutine);
                callback.coroutineSpent = true;
            }
            else
            {
                Debug.LogWarning("Warning: callback coroutine has already been called once and wont work. Skipping.");
            }
        }
        if (callback.callbackAction != null)
        {
            callback.callbackAction();
        }

        yield return null;
    }

    /// <summary>
    /// Assumes actors and setup.actors have the same length, since setup.actors is indexed by i.
    /// Exit moves are awaited one at a time, 0.3 s each, before all actors are destroyed and the
    /// expression memory is cleared.
    /// </summary>
    private IEnumerator HandleCutsceneEnd(Cutscene c)
    {
        float delay = 0.0f;

        for (int i = 0; i < actors.Count; i++)
        {
            if (c.setup.actors[i].posTransOut != Cutscene.ActorPos.NoChange)
            {
                delay = 0.3f;
                yield return StartCoroutine(ActorMove(actors[i], c.setup.actors[i].posTransOut, delay));
            }
        }

        foreach (GameObject actor in actors)
        {
            if (actor)
            {
                GameObject.Destroy(actor);
            }
        }
        actors.Clear();

        lastExpression.Clear();

        yield return new WaitForSecondsRealtime(0.2f);
    }

    private IEnumerator HandleBackgroundFade(bool fadeIn)
    {
        var bg = transform.Find("Background").GetComponent<ImageFadeInOut>();
        bg.Fade(fadeIn);

        yield return null;
    }

    /// <summary>
    /// Returns without doing anything for a null actor or NoChange, and logs when no anchor exists.
    /// A time of 0 snaps the actor instantly without waiting a frame; any other time tweens in
    /// unscaled time.
    /// </summary>
    private IEnumerator ActorMove(GameObject actor, Cutscene.ActorPos p, float time = 0.25f, LeanTweenType movement = LeanTweenType.easeOutBack)
    {
        if (actor == null || p == Cutscene.ActorPos.NoChange)
        {
            yield break;
        }

        if (!anchors.TryGetValue(p.ToString(), out Transform target))
        {
            Debug.LogWarning("There's no anchor with the name: " + p.ToString());
            yield break;
        }

        if (time == 0)
        {
            actor.transform.position = target.transform.position;
            yield break;
        }

        var tween = LeanTween.move(actor, target.position, time)
            .setEase(movement)
            .setIgnoreTimeScale(true);

        yield return StartCoroutine(tween.id.WaitForLeanTween());
    }

    /// <summary>
    /// NoChange reuses this actor's last expression. If none is recorded, nothing plays. The
    /// expression name is passed to ActorAnimator.Play.
    /// </summary>
    private IEnumerator ActorSetExpression(GameObject actor, Cutscene.ActorExpression expression)
    {
        if (actor)
        {
            if (expression == Cutscene.ActorExpression.NoChange)
            {
                if (lastExpression.TryGetValue(actor, out Cutscene.ActorExpression previousExpression))
                {
                    expression = previousExpression;
                }
            }

            if (expression != Cutscene.ActorExpression.NoChange)
            {
                ActorAnimator actorAnimator = actor.GetComponent<ActorAnimator>();

                if (actorAnimator == null)
                {
                    Debug.LogError("Actor is missing ActorAnimator component: name " + actor.name);
                    yield break;
                }

                actorAnimator.Play(expression.ToString());

                lastExpression.Remove(actor);
                lastExpression[actor] = expression;
            }
        }
    }

    private IEnumerator ActorPlayGesture(GameObject actor, Cutscene.ActorGesture gesture)
    {
        if (!actor || gesture == Cutscene.ActorGesture.None)
        {
            yield break;
        }

        ActorAnimator actorAnimator = actor.GetComponent<ActorAnimator>();

        if (actorAnimator == null)
        {
            Debug.LogError("Actor is missing ActorAnimator component: name " + actor.name);
            yield break;
        }

        // The gesture's name is passed to PlayOnce, and the caller waits on the coroutine it
        // returns.
        yield return StartCoroutine(actorAnimator.PlayOnce(gesture.ToString()));
    }

    private void SetVisible(bool visible)
    {
        // Registering or removing the persistent "CutsceneUI" view happens together with the
        // active flag change.
        active = visible;

        if (active)
        {
            UINavigationController.Instance.AddPersistent("CutsceneUI", true);
        }
        else
        {
            UINavigationController.Instance.RemovePersistent("CutsceneUI");
        }
    }
}
