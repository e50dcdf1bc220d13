// The editor's part for racing: the RacingUI view (the racing HUD, the objective / pause / results
// screen and the tutorial prompts) with the children its controllers reference, every button wired
// as the scene would wire it.
using CUL.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.FrontEndUi;

namespace Host
{
    /// <summary>
    /// Build creates the racing view's hierarchy under the navigation transform and fills every
    /// field that RacingUIController and ObjectiveUIController read. Each private helper builds one
    /// subtree and returns the component or object the caller stores, so the tree is complete
    /// before the view is switched off.
    /// </summary>
    public static class RacingUI
    {
        // RacingUI (view + RacingUIController), a child of the navigation, inactive until pushed.
        public static void Build(Transform navigation)
        {
            // The controller sits on the same object as the ScreenFadeUIView. Its transform t is
            // the parent of every HUD child created below.
            GameObject view = Node(GameManager.racingView, navigation, typeof(ScreenFadeUIView));
            var ui = view.AddComponent<RacingUIController>();
            Transform t = view.transform;

            ui.timings = Timings(t);
            Node("Speedo", t, typeof(Text)).AddComponent<Speedo>();
            ui.gravity = Gravity(t);
            // In an expression inside this class, the simple name TurnButton resolves to the
            // helper method below, not to the type, so global:: is needed to reach the enum. The
            // same holds for Pause in the calls that follow.
            ui.turnButtonLeft = TurnButton("TurnLeft", t, global::TurnButton.Control.Left);
            ui.turnButtonRight = TurnButton("TurnRight", t, global::TurnButton.Control.Right);
            // The Restart behaviour and its CanvasGroup go on the button's own object, while
            // ui.restart keeps the Button; a click calls ui.RequestRestart.
            Button restart = Button("Restart", t, "Restart", ui.RequestRestart);
            restart.gameObject.AddComponent<CanvasGroup>();
            restart.gameObject.AddComponent<Restart>();
            ui.restart = restart;
            // Both pause buttons call ui.RequestPause and differ only in PauseButtonType. Only the
            // PreCompletion one is stored, so PauseFinish can be reached only by its name in the
            // hierarchy.
            ui.pause = Pause("Pause", t, ui, global::Pause.PauseButtonType.PreCompletion);
            Pause("PauseFinish", t, ui, global::Pause.PauseButtonType.PostCompletion);
            ui.failedPopup = Label("FailedPopup", t, "Failed").gameObject;
            // FailFlash's image is left fully transparent; red exists only as its FeedbackPulse
            // target colour.
            ui.objFailPulse = Pulse(Node("FailFlash", t, typeof(Image)), Color.red);
            ui.objFailPulse.GetComponent<Image>().color = Color.clear;

            // The Container child is made before the leaderboard is deactivated, so the whole
            // leaderboard starts inactive. LBContentRef comes from Services, not from this tree.
            ui.Leaderboard = Node("Leaderboard", t, typeof(CanvasGroup));
            ui.LBContainer = Node("Container", ui.Leaderboard.transform);
            ui.LBContentRef = Services.LBContentPrefab();
            ui.Leaderboard.SetActive(false);

            Transform tutorial = Node("Tutorial", t).transform;
            ui.tutorial_LeftPane = Pane("LeftPane", tutorial);
            ui.tutorial_RightPane = Pane("RightPane", tutorial);
            ui.tutorial_LeftHint = Label("LeftHint", tutorial, "Hold left to turn left").gameObject;
            ui.tutorial_RightHint = Label("RightHint", tutorial, "Hold right to turn right").gameObject;
            ui.tutorial_BrakeHint = Label("BrakeHint", tutorial, "Hold both to brake").gameObject;
            ui.tutorial_ProgressL = Node("ProgressL", tutorial, typeof(Image));
            ui.tutorial_ProgressR = Node("ProgressR", tutorial, typeof(Image));
            ui.tutorial_ProgressBrake = Node("ProgressBrake", tutorial, typeof(Image));
            // All three progress bars get the same 300 by 12 size. The cast assumes Node gives UI
            // nodes a RectTransform and throws InvalidCastException otherwise.
            foreach (GameObject bar in new[] { ui.tutorial_ProgressL, ui.tutorial_ProgressR, ui.tutorial_ProgressBrake })
                ((RectTransform)bar.transform).sizeDelta = new Vector2(300f, 12f);
            // QuitLevel starts with its Image disabled and an ImageFadeInOut with transitionTime
            // 0.3; nothing in this file enables the image.
            ui.tutorial_QuitLevel = Node("QuitLevel", tutorial, typeof(Image));
            ui.tutorial_QuitLevel.GetComponent<Image>().enabled = false;
            ui.tutorial_QuitLevel.AddComponent<ImageFadeInOut>().transitionTime = 0.3f;

            ui.objectiveUI = ObjectiveUI(t);

            // The blocker is created after every other child of the view, so it is the last
            // sibling and draws above the rest of the HUD. It is fully transparent and starts
            // disabled.
            var blocker = Node("InputBlocker", t, typeof(Image)).GetComponent<Image>();
            blocker.color = Color.clear;
            blocker.enabled = false;
            ui.inputBlocker = blocker;

            view.SetActive(false);
        }

        /// <summary>
        /// The row counts passed to Rows fix the lengths of the arrays Timings receives: 5 lap
        /// rows, 4 previous-attempt rows and 4 previous-lap rows.
        /// </summary>
        static Timings Timings(Transform parent)
        {
            GameObject go = Node("Timings", parent, typeof(CanvasGroup));
            var timings = go.AddComponent<Timings>();
            timings.AttemptTime = Label("AttemptTime", go.transform, "");
            // With text: true this pulse recolours the label's text instead of an image.
            timings.AttemptTimePulse = Pulse(timings.AttemptTime.gameObject, Color.white, text: true);
            timings.colLapTimeCounter = Color.white;
            timings.colLapTimeBest = new Color(0.7f, 0.4f, 1f);
            timings.colLapTimeValid = Color.yellow;
            timings.colUntouched = new Color(1f, 1f, 1f, 0.3f);
            (timings.LapTimesCont, timings.LapTimes, timings.LapTimeLabels) = Rows("LapTimes", go.transform, "Lap", 5);
            (timings.PrevAttemptTimesCont, timings.PrevAttemptTimes, timings.PrevAttemptTimeLabels) = Rows("PrevAttemptTimes", go.transform, "Attempt", 4);
            (timings.PrevLapTimesCont, timings.PrevLapTimes, timings.PrevLapTimeLabels) = Rows("PrevLapTimes", go.transform, "PrevLap", 4);
            timings.PrevAttemptTimeAlpha = Curve(0f, 1f, 1f, 0.3f);
            timings.PrevLapTimeAlpha = Curve(0f, 1f, 1f, 0.3f);
            return timings;
        }

        // A container of rows, each a text: Name0, Name1, ...
        static (GameObject, GameObject[], TextMeshProUGUI[]) Rows(string name, Transform parent, string row, int count)
        {
            // Example: Rows("LapTimes", parent, "Lap", 5) gives a LapTimes node with labels Lap0
            // to Lap4, and rows[i] is always labels[i]'s own GameObject. A count of 0 gives a bare
            // container and two empty arrays.
            GameObject cont = Node(name, parent);
            var rows = new GameObject[count];
            var labels = new TextMeshProUGUI[count];
            for (int i = 0; i < count; i++)
            {
                labels[i] = Label(row + i, cont.transform, "");
                rows[i] = labels[i].gameObject;
            }
            return (cont, rows, labels);
        }

        static Gravity Gravity(Transform parent)
        {
            GameObject go = Node("Gravity", parent);
            var gravity = go.AddComponent<Gravity>();
            // Gravity keeps its own transform as rect, plus a CanvasGroup and two labels: Value,
            // empty at build, and Label, reading Gravity.
            gravity.rect = (RectTransform)go.transform;
            gravity.cg = go.AddComponent<CanvasGroup>();
            gravity.text = Label("Value", go.transform, "");
            gravity.label = Label("Label", go.transform, "Gravity");
            return gravity;
        }

        // A hold-to-steer area; its Highlight shows while pressed.
        static TurnButton TurnButton(string name, Transform parent, TurnButton.Control control)
        {
            // The area's Image is made clear rather than removed, so it stays invisible but
            // remains a Graphic that can take pointer input. The Highlight child, with its own
            // CanvasGroup, is handed to the button as visual.
            GameObject go = Node(name, parent, typeof(Image));
            go.GetComponent<Image>().color = Color.clear;
            GameObject highlight = Node("Highlight", go.transform, typeof(Image), typeof(CanvasGroup));
            var button = go.AddComponent<TurnButton>();
            button.control = control;
            button.visual = highlight;
            return button;
        }

        static Pause Pause(string name, Transform parent, RacingUIController ui, Pause.PauseButtonType type)
        {
            // Each pause button carries two white pulses, one on a Highlight and one on a 40 by 40
            // Outline, and the Pause component gets both as RectTransforms.
            Button b = Button(name, parent, "Pause", ui.RequestPause);
            b.gameObject.AddComponent<CanvasGroup>();
            GameObject highlight = Node("Highlight", b.transform, typeof(Image));
            Pulse(highlight, Color.white);
            GameObject outline = Node("Outline", b.transform, typeof(Image));
            ((RectTransform)outline.transform).sizeDelta = new Vector2(40f, 40f);
            Pulse(outline, Color.white);
            var pause = b.gameObject.AddComponent<Pause>();
            pause.pauseButtonType = type;
            pause.highlight = (RectTransform)highlight.transform;
            pause.highlightOutline = (RectTransform)outline.transform;
            return pause;
        }

        static GameObject Pane(string name, Transform parent)
        {
            GameObject pane = Node(name, parent, typeof(Image));
            // The Arrow's FeedbackHighlight acts on its image. Only the pane is returned, so the
            // arrow is reached through the pane.
            Node("Arrow", pane.transform, typeof(Image)).AddComponent<FeedbackHighlight>().affectImage = true;
            return pane;
        }

        /// <summary>
        /// A pulse acts on exactly one of text or image, never both, and always cancels running
        /// tweens first.
        /// </summary>
        static FeedbackPulse Pulse(GameObject go, Color target, bool text = false)
        {
            var p = go.AddComponent<FeedbackPulse>();
            p.affectText = text;
            p.affectImage = !text;
            p.cancelTweensFirst = true;
            p.targetColour = target;
            return p;
        }

        // The objective panel: level name, format title, three star objectives (cloned from the slot
        // templates), lap markers, the buttons of each context and the pause screen's volume controls.
        static ObjectiveUIController ObjectiveUI(Transform parent)
        {
            GameObject go = Node("ObjectiveUI", parent, typeof(CanvasGroup));
            var obj = go.AddComponent<ObjectiveUIController>();
            Transform t = go.transform;

            GameObject background = Node("Background", t, typeof(Image));
            obj.background = (RectTransform)background.transform;
            obj.backgroundImg = background.GetComponent<Image>();
            obj.backgroundImg.color = new Color(0f, 0f, 0f, 0.8f);
            obj.levelName = Label("LevelName", t, "");
            obj.levelNameColTo = Color.white;

            GameObject titleCont = Node("TitleCont", t, typeof(LayoutElement));
            obj.titleCont = titleCont.GetComponent<LayoutElement>();
            obj.titleCont.minHeight = 60f;
            // Several ...From fields are set to a different value from the one just given to the
            // matching component. Title minHeight is 60 against 20, slot and star spacing is 10
            // against 2, and the slot background is half-opaque black against clear.
            obj.titleContHeightFrom = 20f;
            obj.titleBacking = Node("TitleBacking", titleCont.transform, typeof(Image)).GetComponent<Image>();
            obj.titleBacking.color = new Color(1f, 0.8f, 0f, 1f);
            obj.title = Label("Title", titleCont.transform, "");

            GameObject slots = Node("ObjectiveSlots", t, typeof(Image), typeof(VerticalLayoutGroup));
            obj.objectiveSlots = slots.GetComponent<Image>();
            obj.objectiveSlots.color = new Color(0f, 0f, 0f, 0.5f);
            obj.objectiveSlotsFrom = Color.clear;
            obj.objV = slots.GetComponent<VerticalLayoutGroup>();
            obj.objV.spacing = 10f;
            obj.objVSpacingFrom = 2f;
            // objSlot holds the slot template built under ObjectiveSlots, so the template itself
            // sits in that VerticalLayoutGroup.
            obj.objSlot = ObjectiveSlot(slots.transform);

            GameObject stars = Node("Stars", t, typeof(VerticalLayoutGroup));
            obj.starV = stars.GetComponent<VerticalLayoutGroup>();
            obj.starV.spacing = 10f;
            obj.starVSpacingFrom = 2f;
            // The star icon template is at least 48 by 48 through its LayoutElement, and its Icon
            // child carries its own Canvas next to the Image.
            obj.objSlotIcon = Node("ObjSlotIcon", stars.transform, typeof(LayoutElement));
            var iconLE = obj.objSlotIcon.GetComponent<LayoutElement>();
            iconLE.minWidth = iconLE.minHeight = 48f;
            Node("Icon", obj.objSlotIcon.transform, typeof(Image), typeof(Canvas));

            obj.objExtra = Label("ObjExtra", t, "");
            obj.objExtraLE = obj.objExtra.gameObject.AddComponent<LayoutElement>();

            obj.buttonGroup = Node("Buttons", t, typeof(CanvasGroup));
            obj.buttonGroupCG = obj.buttonGroup.GetComponent<CanvasGroup>();
            Transform b = obj.buttonGroup.transform;
            obj.firstDivider = Node("FirstDivider", b, typeof(Image));
            // Finish and Quit are separate buttons that both call obj.Quit; Continue, Resume and
            // Begin each have their own handler.
            obj.continueBtn = Button("Continue", b, "Continue", obj.Continue).gameObject;
            obj.quitBtn = Button("Quit", b, "Quit", obj.Quit).gameObject;
            obj.finishBtn = Button("Finish", b, "Finish", obj.Quit).gameObject;
            obj.resumeBtn = Button("Resume", b, "Resume", obj.Resume).gameObject;
            obj.beginBtn = Button("Begin", b, "Begin", obj.Begin).gameObject;

            obj.audioContainer = Node("Audio", b);
            // A PlayerData must already be in the scene when Build runs. If FindObjectOfType
            // returns null, creating the SetSfxVolume delegate below throws NullReferenceException
            // and Build stops part way.
            var playerData = Object.FindObjectOfType<PlayerData>();
            Transform a = obj.audioContainer.transform;
            // Each volume button passes a fixed argument to the setter, 1 for on and 0 for off, so
            // these buttons offer no level in between.
            Button<float>("SfxOn", a, "Sound on", playerData.SetSfxVolume, 1f);
            Button<float>("SfxOff", a, "Sound off", playerData.SetSfxVolume, 0f);
            Button<float>("MusicOn", a, "Music on", playerData.SetMusicVolume, 1f);
            Button<float>("MusicOff", a, "Music off", playerData.SetMusicVolume, 0f);

            // These three curves repeat, argument for argument, the ones ObjectiveSlot sets on the
            // slot template. Change both together to keep the panel and its slots alike.
            obj.smooth = Curve(0f, 0f, 1f, 1f);
            obj.quickfade = Curve(0f, 0f, 0.5f, 1f, 1f, 1f);
            obj.superquickfade = Curve(0f, 0f, 0.8f, 0f, 1f, 1f);
            return obj;
        }

        // The template the panel clones for stars 1 to 3.
        static GameObject ObjectiveSlot(Transform parent)
        {
            // The template holds a backing CanvasGroup, a size-32 text inside a container at least
            // 400 by 48, a highlight, two flash images, and the star sprites, effects and curves
            // the slot uses.
            GameObject go = Node("ObjSlot", parent);
            var slot = go.AddComponent<ObjectiveSlot>();
            slot.backing = Node("Backing", go.transform, typeof(Image), typeof(CanvasGroup)).GetComponent<CanvasGroup>();
            GameObject textCont = Node("TextCont", go.transform, typeof(LayoutElement));
            slot.objTextContLE = textCont.GetComponent<LayoutElement>();
            slot.objTextContLE.minWidth = 400f;
            slot.objTextContLE.minHeight = 48f;
            slot.text = Label("Text", textCont.transform, "");
            slot.text.fontSize = 32f;
            slot.textRect = (RectTransform)slot.text.transform;
            slot.textCG = slot.text.gameObject.AddComponent<CanvasGroup>();
            slot.highlight = Node("Highlight", go.transform, typeof(Image), typeof(CanvasGroup));
            slot.highlightCG = slot.highlight.GetComponent<CanvasGroup>();
            slot.flash = Pulse(Node("Flash", go.transform, typeof(Image)), Color.white);
            slot.flashReveal = Pulse(Node("FlashReveal", go.transform, typeof(Image)), Color.white);
            // The chained assignment makes both flash images transparent; like FailFlash, they get
            // white only as their pulse target.
            slot.flash.GetComponent<Image>().color = slot.flashReveal.GetComponent<Image>().color = Color.clear;
            slot.starCollected = Sprite("StarCollected");
            slot.starUncollected = Sprite("StarUncollected");
            slot.starIconFaded = new Color(1f, 1f, 1f, 0.3f);
            slot.UIChallengeBurst = Prefabs.Build("UIChallengeBurst", p => { p.AddComponent<RectTransform>(); p.AddComponent<ParticleSystem>(); });
            slot.UIChallengeShockwave = Prefabs.Build("UIChallengeShockwave", p =>
            {
                p.AddComponent<RectTransform>();
                p.AddComponent<LineRenderer>();
                p.AddComponent<UIChallengeShockwave>();
            });
            slot.starContFrom = new Vector2(24f, 24f);
            slot.starAwarded = "StarAwarded";
            slot.smooth = Curve(0f, 0f, 1f, 1f);
            slot.quickfade = Curve(0f, 0f, 0.5f, 1f, 1f, 1f);
            slot.superquickfade = Curve(0f, 0f, 0.8f, 0f, 1f, 1f);
            return go;
        }
    }
}
