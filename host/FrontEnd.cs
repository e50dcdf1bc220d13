// The editor's part for the front end: the canvas of the boot scene with its navigation and views
// (language, title, galaxy map (Galaxy.cs), credits, cutscenes, racing), and every button wired as
// the scene would wire it.
using System.Collections.Generic;
using CUL.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.FrontEndUi;

namespace Host
{
    /// <summary>
    /// Builds the whole front-end canvas in code. Every view becomes a child of the Navigation
    /// node, so each helper below takes that transform and adds one view to it.
    /// </summary>
    public static class FrontEnd
    {
        // Canvas/Navigation/<views>, then Canvas/ScreenFader. Returns the canvas.
        public static Canvas BuildCanvas(GameManager gm)
        {
            // The canvas is given its RectTransform when the object is created and is sized 1920
            // by 1080 canvas units.
            GameObject canvasGo = new GameObject("Canvas", typeof(RectTransform));
            var canvasRect = (RectTransform)canvasGo.transform;
            canvasRect.sizeDelta = new Vector2(1920f, 1080f);
            var canvas = canvasGo.AddComponent<Canvas>();
            // GraphicRaycaster lets the canvas's buttons receive pointer clicks; without it no
            // Button built here would respond.
            canvasGo.AddComponent<GraphicRaycaster>();
            canvasGo.AddComponent<FrontEndNames>();

            // Navigation carries the UINavigationController. Each Build call below adds one view
            // under it, so the order of these calls is also the views' sibling order.
            Transform nav = Node("Navigation", canvasGo.transform, typeof(UINavigationController)).transform;
            BuildLanguageView(nav);
            BuildTitleView(nav, gm);
            Galaxy.Build(nav);
            BuildCreditsView(nav);
            BuildCutsceneView(nav);
            Race.BuildRacingUI(nav);
            Story.BuildBinaryView(nav);
            // Every view built so far is switched off, so the scene starts with none of them
            // showing. The coin view is built after this loop, so it is the only view left active.
            foreach (Transform view in nav) view.gameObject.SetActive(false);
            Story.BuildCoinView(nav);
            return canvas;
        }

        /// <summary>
        /// Views fade by default through ScreenFadeUIView. Passing false gives a plain UIView
        /// instead, as the cutscene view does.
        /// </summary>
        static GameObject View(string name, Transform nav, bool fades = true)
        {
            return Node(name, nav, fades ? typeof(ScreenFadeUIView) : typeof(UIView));
        }

        static void BuildLanguageView(Transform nav)
        {
            GameObject view = View(GameManager.languageView, nav);
            var controller = view.AddComponent<LanguageUIController>();
            Label("Title", view.transform, "Language");
            Transform list = Node("Buttons", view.transform).transform;

            // A single language button is built and handed to the controller as languageButtonRef.
            // Its label is found through the child named Text, so this fails with a null reference
            // if Button ever names that child differently.
            Button template = Button("LanguageButton", list, "", null);
            var toggle = template.gameObject.AddComponent<ToggleButton>();
            var languageButton = template.gameObject.AddComponent<LanguageButton>();
            languageButton.controller = controller;
            languageButton.toggleButton = toggle;
            languageButton.text = template.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            template.onClick.AddPersistentListener(languageButton.OnClick);

            controller.languageButtonRef = template.gameObject;
            // Back and OK both call BackButtonCallback, so either one leaves the view the same
            // way.
            controller.backButton = Button("BackButton", view.transform, "Back", controller.BackButtonCallback).gameObject;
            controller.okButton = Button("OKButton", view.transform, "OK", controller.BackButtonCallback).gameObject;
        }

        static void BuildTitleView(Transform nav, GameManager gm)
        {
            GameObject view = View(GameManager.titleView, nav);
            Button("PlayButton", view.transform, "Play", gm.RequestGalaxyUICallback);
            Button("CreditsButton", view.transform, "Credits", gm.RequestCreditsUICallback);
            Button("LanguageButton", view.transform, "Language", gm.RequestLanguageUICallback);

            // The effects button carries a ToggleButton next to DisableRenderFXToggleButton, and
            // its click goes to that component's Toggle rather than to GameManager.
            Button fx = Button("RenderFXButton", view.transform, "Effects", null);
            fx.gameObject.AddComponent<ToggleButton>();
            var fxToggle = fx.gameObject.AddComponent<DisableRenderFXToggleButton>();
            fx.onClick.AddPersistentListener(fxToggle.Toggle);

            // The services manager must already be in the scene when the canvas is built. If
            // FindObjectOfType finds none it returns null, and wiring the two buttons below from
            // it throws.
            var services = UnityEngine.Object.FindObjectOfType<GameServicesManager>();
            Button("LeaderboardsButton", view.transform, "Leaderboards", services.ShowLeaderboardsUI);
            Button("AchievementsButton", view.transform, "Achievements", services.ShowAchievementsUI);
        }

        static void BuildCreditsView(Transform nav)
        {
            GameObject view = View(GameManager.creditsView, nav);
            var credits = view.AddComponent<CreditsUIController>();
            // The credits text lives under the ScrollView node, and the controller is given that
            // node's ScrollRect.
            GameObject scroll = Node("ScrollView", view.transform, typeof(ScrollRect));
            Label("Text", scroll.transform, "Credits");
            credits.scrollRect = scroll.GetComponent<ScrollRect>();
            Button("BackButton", view.transform, "Back", credits.BackButtonCallback);
        }

        static void BuildCutsceneView(Transform nav)
        {
            GameObject view = View("CutsceneUI", nav, false);
            var cutscenes = view.AddComponent<CutsceneUIController>();

            // A dim backdrop: black at 60% alpha, with its Image disabled at the start and an
            // ImageFadeInOut of 0.2 seconds attached.
            GameObject background = Node("Background", view.transform, typeof(Image));
            background.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
            background.GetComponent<Image>().enabled = false;
            background.AddComponent<ImageFadeInOut>().transitionTime = 0.2f;

            Node("ActorParent", view.transform);
            Transform anchors = Node("ActorAnchors", view.transform).transform;
            // The five anchors sit 630 apart at y -200. For example, i = 0 puts OffLeft at x -300,
            // i = 2 puts Center at 960, and i = 4 puts OffRight at 2220.
            string[] positions = { "OffLeft", "Left", "Center", "Right", "OffRight" };
            for (int i = 0; i < positions.Length; i++)
                Placed(positions[i], anchors, new Vector2(-300f + 630f * i, -200f), Vector2.zero);

            // Slot 0 of the actor list is left null. Mother and Rogue fill slots 1 and 2, each as
            // a prefab built by Actor.
            cutscenes.actorPrefabsRefs = new List<GameObject> { null, Actor("Mother"), Actor("Rogue") };

            // Taps anywhere move the dialogue on (input 0); the two answer buttons give 1 and 2.
            GameObject box = Node("DialogueBox", view.transform, typeof(CanvasGroup));
            var dialogue = box.AddComponent<DialogueBox>();
            dialogue.dialogueIsSkippable = true;
            box.AddComponent<ArabicTextWizard>().enableRTL = true;
            box.AddComponent<DialogueEcho>();
            Button("ContinueButton", view.transform, "", dialogue.OnPlayerInput, 0);
            // Moving the box to the last sibling makes it draw above the full-view continue button
            // and take pointer hits first. That way taps on the answer buttons reach them and not
            // the continue button.
            box.transform.SetAsLastSibling();

            GameObject panel = Node("Panel", box.transform, typeof(Image));
            var pulse = panel.AddComponent<FeedbackPulse>();
            pulse.affectImage = true;
            pulse.disableIfInvisible = false;
            // One pulse serves as both the typing feedback and the input feedback.
            dialogue.panelTypingFeedback = pulse;
            dialogue.panelInputFeedback = pulse;
            Typer typer = Label("Text", box.transform, "").gameObject.AddComponent<Typer>();
            typer.charsPerSecond = 40;
            dialogue.charSkipCount = 4;
            Node("ButtonText", box.transform).AddComponent<Text>();
            AnswerButton("Button1", box.transform).onClick.AddPersistentListener(dialogue.OnPlayerInput, 1);
            AnswerButton("Button2", box.transform).onClick.AddPersistentListener(dialogue.OnPlayerInput, 2);
            dialogue.button = "DialogueButton";
            dialogue.talkMother = "TalkMother";
            dialogue.talkLastMother = "TalkLastMother";
            dialogue.talkRogue = "TalkRogue";
            dialogue.talkLastRogue = "TalkLastRogue";
        }

        // Answer buttons carry a legacy UI Text label, which DialogueBox writes to.
        static Button AnswerButton(string name, Transform parent)
        {
            GameObject go = Node(name, parent, typeof(Image));
            Node("Text", go.transform).AddComponent<Text>();
            return go.AddComponent<Button>();
        }

        /// <summary>
        /// Actor prefabs are UI objects made of a RectTransform, an Image and an ActorAnimator, and
        /// nothing else.
        /// </summary>
        static GameObject Actor(string name)
        {
            return Prefabs.Build(name, p =>
            {
                p.AddComponent<RectTransform>();
                p.AddComponent<Image>();
                p.AddComponent<ActorAnimator>();
            });
        }
    }
}
