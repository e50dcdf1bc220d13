/*
 * Serializable data for one cutscene: the actors placed at setup, a list of events, and an end
 * marker. Events form a chain in which each BaseEvent either names its nextEvent or falls through
 * to the next list entry, and a question holds one branch target per button. The player reads
 * ActorId values as indexes into its prefab list. It uses the names of positions, expressions and
 * gestures as anchor and animation names, so renaming an enum member changes what it looks up.
 */
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class Cutscene
{
    public Setup setup = new Setup();
    public List<BaseEvent> events = new List<BaseEvent>();
    public End end = new End();

    #region Enums
    public enum DialogueDeliverySpeed
    {
        NoChange = 0,
        Normal = 1,
        Fast = 2,
        ReallyFast = 3,
        Slow = 4,
        ReallySlow = 5
    }

    public enum ActorPos
    {
        /// <summary>
        /// NoChange is -1 so that the real positions OffLeft to OffRight take the values 0 to 4.
        /// </summary>
        NoChange = -1,
        OffLeft = 0,
        Left = 1,
        Center = 2,
        Right = 3,
        OffRight = 4
    }

    /// <summary>
    /// The numeric value indexes the player's actorPrefabsRefs, so the prefab order must follow
    /// this enum. None is never instantiated.
    /// </summary>
    public enum ActorId
    {
        None = 0,
        Mother = 1,
        Rogue = 2
    }

    public enum ActorExpression
    {
        NoChange = 0,
        Idle = 1,
        IdleThinking = 2,
        Angry = 3,
        Sad = 4,
        Happy = 5
    }

    public enum ActorGesture
    {
        None = 0,
        Laugh = 1,
        Sigh = 2,
        Love = 3,
        Shrug = 4,
        Wink = 5,
        Thinking = 6,
        Glitch = 7
    }
    #endregion

    #region Inner classes
    [System.Serializable]
    public class ActorInfo
    {
        public ActorId id;
        public ActorPos pos;
        public ActorExpression expression;
        public ActorPos posTransIn;
        public ActorPos posTransOut;

        /// <summary>
        /// posFromOnPlay is stored as posTransIn and posToOnStop as posTransOut. NoChange means the
        /// actor snaps straight to pos at setup and is not moved at the end.
        /// </summary>
        public ActorInfo(ActorId id, ActorPos pos, ActorExpression expression, ActorPos posFromOnPlay = ActorPos.NoChange, ActorPos posToOnStop = ActorPos.NoChange)
        {
            this.id = id;
            this.pos = pos;
            this.expression = expression;
            this.posTransIn = posFromOnPlay;
            this.posTransOut = posToOnStop;
        }
    }

    [System.Serializable]
    public class Setup
    {
        public List<ActorInfo> actors = new List<ActorInfo>();
    }

    [System.Serializable]
    public class End
    {
        public End()
        {
        }
    }

    // Dialogue
    [System.Serializable]
    public class DialogueElement : ActionElement
    {
        public string key = string.Empty;
        public DialogueDeliverySpeed speed;

        /// <summary>
        /// speed keeps its default of NoChange unless the ActionDialogue speed constructor sets it.
        /// </summary>
        public DialogueElement(string key)
        {
            this.key = key;
        }
    }
        
    [System.Serializable]
    public class ActionElement
    {
        public ActorPos posBefore = ActorPos.NoChange;
        public ActorPos posAfter = ActorPos.NoChange;
        public ActorExpression expression;
        public ActorGesture gestureBefore;
        public ActorGesture gestureAfter;

        public float delayBefore;
        /// <summary>
        /// Delays are in seconds and are waited in real time, so they ignore the time scale.
        /// </summary>
        public float delayAfter = 0.05f;
    }

    // Question
    [System.Serializable]
    public class ActionQuestion : ActionDialogue
    {
        public string button1Key = "CutsceneUI_Button1Default";
        public string button2Key = "CutsceneUI_Button2Default";

        /// <summary>
        /// Both branch targets default to null.
        /// </summary>
        public BaseEvent button1Next = null;
        public BaseEvent button2Next = null;

        public int result = 0;

        public ActionQuestion(List<string> keys, int actor = 0) : base(keys, actor)
        {

        }
            
        public ActionQuestion(List<string> keys, DialogueDeliverySpeed speed, int actor = 0) : base(keys, speed, actor)
        {

        }

        public void SetQuestion(string key1, string key2, BaseEvent next1, BaseEvent next2)
        {
            SetKeys(key1, key2);
            SetNexts(next1, next2);
        }

        public void SetKeys(string key1, string key2)
        {
            button1Key = key1;
            button2Key = key2;
        }

        public void SetNexts(BaseEvent next1 = null, BaseEvent next2 = null)
        {
            button1Next = next1;
            button2Next = next2;
        }
    }

    [System.Serializable]
    public class ActionDialogue : Action
    {
        public ActionDialogue(List<string> keys, int actor = 0)
        {
            this.actor = actor;

            foreach (string key in keys)
            {
                actions.Add(new DialogueElement(key));
            }
        }

        /// <summary>
        /// The speed is applied only to the first line. keys must be non-empty, because actions[0]
        /// is read directly.
        /// </summary>
        public ActionDialogue(List<string> keys, DialogueDeliverySpeed speed, int actor = 0) : this(keys, actor)
        {
            DialogueElement firstDialogueElement = (DialogueElement)actions[0];
            firstDialogueElement.speed = speed;
        }
    }

    public class Action : BaseEvent
    {
        /// <summary>
        /// actor indexes the actors created from setup.actors, in setup order.
        /// </summary>
        public int actor = 0;
        public List<ActionElement> actions = new List<ActionElement>();
    }

    [System.Serializable]
    public class Callback : BaseEvent
    {
        /// <summary>
        /// An IEnumerator can be run only once, so the player sets coroutineSpent after running it
        /// and skips it on later visits. callbackAction runs on every visit.
        /// </summary>
        public IEnumerator callbackCoroutine;
        public bool coroutineSpent = false;
        public System.Action callbackAction;
        public Callback()
        {

        }
        public Callback(IEnumerator callback)
        {
            this.callbackCoroutine = callback;
        }
        public Callback(System.Action callbackAction)
        {
            this.callbackAction = callbackAction;
        }
    }

    [System.Serializable]
    public class BaseEvent
    {
        /// <summary>
        /// endAfterThisEvent stops the cutscene after this event even when nextEvent is set. A
        /// non-null nextEvent takes priority over list order.
        /// </summary>
        public bool endAfterThisEvent = false;
        public BaseEvent nextEvent = null;

        public float delayBefore = 0.2f;
        public float delayAfter = 0.1f;
    }
    #endregion
}
