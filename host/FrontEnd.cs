// The editor's part for the front end: the canvas of the boot scene with its navigation and views
// (language, title, galaxy map, credits, cutscenes, racing), the prefabs the map clones, and every
// button wired as the scene would wire it.
using System.Collections.Generic;
using CUL.UI;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.FrontEndUi;

namespace Host
{
    public static class FrontEnd
    {
        public const float NodeSpacing = 150f;
        public const float FirstNodeX = 100f;

        // The first challenge of each chapter from Tutorial on (the markers' availableChapter;
        // the last node of a chapter holds the unlock line). Agrees with StoryManager.ChapterBounds.
        static readonly int[] ChapterStarts = { 0, 6, 17, 39, 40, 41 };

        // Canvas/Navigation/<views>, then Canvas/ScreenFader. Returns the canvas.
        public static Canvas BuildCanvas(GameManager gm)
        {
            GameObject canvasGo = new GameObject("Canvas", typeof(RectTransform));
            var canvasRect = (RectTransform)canvasGo.transform;
            canvasRect.sizeDelta = new Vector2(1920f, 1080f);
            var canvas = canvasGo.AddComponent<Canvas>();
            canvasGo.AddComponent<GraphicRaycaster>();
            canvasGo.AddComponent<FrontEndNames>();

            Transform nav = Node("Navigation", canvasGo.transform, typeof(UINavigationController)).transform;
            BuildLanguageView(nav);
            BuildTitleView(nav, gm);
            BuildGalaxyView(nav);
            BuildCreditsView(nav);
            BuildCutsceneView(nav);
            Race.BuildRacingUI(nav);
            foreach (Transform view in nav) view.gameObject.SetActive(false);
            return canvas;
        }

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

            Button template = Button("LanguageButton", list, "", null);
            var toggle = template.gameObject.AddComponent<ToggleButton>();
            var languageButton = template.gameObject.AddComponent<LanguageButton>();
            languageButton.controller = controller;
            languageButton.toggleButton = toggle;
            languageButton.text = template.transform.Find("Text").GetComponent<TextMeshProUGUI>();
            template.onClick.AddPersistentListener(languageButton.OnClick);

            controller.languageButtonRef = template.gameObject;
            controller.backButton = Button("BackButton", view.transform, "Back", controller.BackButtonCallback).gameObject;
            controller.okButton = Button("OKButton", view.transform, "OK", controller.BackButtonCallback).gameObject;
        }

        static void BuildTitleView(Transform nav, GameManager gm)
        {
            GameObject view = View(GameManager.titleView, nav);
            Button("PlayButton", view.transform, "Play", gm.RequestGalaxyUICallback);
            Button("CreditsButton", view.transform, "Credits", gm.RequestCreditsUICallback);
            Button("LanguageButton", view.transform, "Language", gm.RequestLanguageUICallback);

            Button fx = Button("RenderFXButton", view.transform, "Effects", null);
            fx.gameObject.AddComponent<ToggleButton>();
            var fxToggle = fx.gameObject.AddComponent<DisableRenderFXToggleButton>();
            fx.onClick.AddPersistentListener(fxToggle.Toggle);
        }

        static void BuildGalaxyView(Transform nav)
        {
            GameObject view = View(GameManager.galaxyView, nav);
            var galaxy = view.AddComponent<GalaxyUIController>();
            var cam = view.AddComponent<CameraController>();

            GameObject scroll = Node("ScrollView", view.transform, typeof(ScrollRect));
            GameObject content = Node("Content", scroll.transform);
            var contentRect = (RectTransform)content.transform;
            contentRect.anchorMin = contentRect.anchorMax = new Vector2(0f, 0.5f);
            contentRect.pivot = new Vector2(0f, 0.5f);
            contentRect.sizeDelta = new Vector2(1920f, 1080f);
            cam.content = contentRect;
            cam.scrollRect = scroll.GetComponent<ScrollRect>();

            UnlockLine line = BuildUnlockLine(content.transform, galaxy);

            int rows = Google2u.Challenges.Instance.Rows.Count;
            for (int id = 0; id < rows; id++)
            {
                float y = (id % 3 - 1) * 160f;
                GameObject m = Placed(string.Format("Marker{0:00}", id), content.transform, new Vector2(FirstNodeX + NodeSpacing * id, y), new Vector2(96f, 96f));
                var marker = m.AddComponent<ChallengeMarker>();
                marker.challengeNumber = (Google2u.Challenges.rowIds)id;
                marker.galaxyUIController = galaxy;
                for (int c = 0; c < ChapterStarts.Length; c++)
                    if (id >= ChapterStarts[c])
                    {
                        marker.availableChapter = StoryManager.Chapter.Tutorial + c;
                        marker.impedeUnlockline = c + 1 < ChapterStarts.Length ? id == ChapterStarts[c + 1] - 1 : id == rows - 1;
                    }
                if (id == 16) marker.challengeAppearance = ChallengeControl.ChallengeAppearance.SecurityNexus;
                if (id == 38) marker.challengeAppearance = ChallengeControl.ChallengeAppearance.ThePrism;
            }

            var fancy = Node("FancyLines", content.transform).AddComponent<FancyLines>();
            fancy.mat = new Material(Shader.Find("UI/Default")) { name = "FancyLines" };
            fancy.fadeIn = Curve(0f, 0f, 1f, 1f);

            galaxy.scrollContentRef = content;
            galaxy.unlockLineRef = line.gameObject;
            galaxy.popupPos = Placed("PopupPos", content.transform, new Vector2(0f, 200f), Vector2.zero);
            galaxy.filePopupPos = Placed("FilePopupPos", content.transform, new Vector2(0f, -200f), Vector2.zero);
            galaxy.challengeControlRef = BuildChallengeControlPrefab();

            GameObject busy = Node("BusyOverlay", view.transform, typeof(Image));
            busy.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
            busy.GetComponent<Image>().enabled = false;
            galaxy.screenBusy = busy.AddComponent<ImageFadeInOut>();
            galaxy.screenBusy.transitionTime = 0.2f;

            galaxy.backButton = Button("BackButton", view.transform, "Back", galaxy.BackButtonCallback).gameObject;
        }

        static UnlockLine BuildUnlockLine(Transform content, GalaxyUIController galaxy)
        {
            GameObject go = Placed("UnlockLine", content, Vector2.zero, new Vector2(8f, 1080f));
            var line = go.AddComponent<UnlockLine>();
            line.controller = galaxy;
            line.root = Node("Root", go.transform, typeof(CanvasGroup));
            line.tutorialRoot = Node("Tutorial", line.root.transform);
            line.introRoot = Node("Intro", line.root.transform);
            line.expansionRoot = Node("Expansion", line.root.transform);
            line.quarantineRoot = Node("Quarantine", line.root.transform);
            line.systemFailureRoot = Node("SystemFailure", line.root.transform);
            line.epilogueRoot = Node("Epilogue", line.root.transform);
            line.starFalloff = Curve(0f, 1f, 300f, 0f);
            line.stepVSPitch = Curve(0f, 0.8f, 2000f, 1.4f);
            line.stepVSVol = Curve(0f, 0f, 200f, 1f);
            line.lastPosCol = new Color(0f, 1f, 1f, 1f);
            line.starAwarded = "UnlockLineStar";
            line.unlockLineMoving = "UnlockLineMoving";
            line.unlockLineLastPos = Prefabs.Build("UnlockLineLastPos", p =>
            {
                p.AddComponent<RectTransform>();
                p.AddComponent<Image>();
                p.AddComponent<UIUnlockLineLastPos>();
            });
            return line;
        }

        static GameObject BuildChallengeControlPrefab()
        {
            GameObject burst = Prefabs.Build("UIChallengeBurst", p => p.AddComponent<RectTransform>());
            GameObject shockwave = Prefabs.Build("UIChallengeShockwave", p =>
            {
                p.AddComponent<LineRenderer>();
                p.AddComponent<UIChallengeShockwave>();
            });
            GameObject popup = BuildPopupPrefab();

            return Prefabs.Build("ChallengeControl", p =>
            {
                p.AddComponent<RectTransform>();
                p.AddComponent<CanvasGroup>();
                var cc = p.AddComponent<ChallengeControl>();
                GameObject container = Node("ButtonContainer", p.transform, typeof(CanvasGroup));
                cc.buttonContainer = container.GetComponent<CanvasGroup>();
                cc.back = Node("Back", container.transform).AddComponent<Image>();
                cc.front = Node("Front", container.transform).AddComponent<Image>();
                cc.leaderboardGlow = Node("LeaderboardGlow", container.transform).AddComponent<Image>();
                cc.rogueGlow = Node("RogueGlow", container.transform).AddComponent<Image>();
                cc.crown = Node("Crown", container.transform).AddComponent<Image>();
                cc.text = Label("Text", p.transform, "");
                cc.button = Node("Button", p.transform, typeof(Image)).AddComponent<Button>();
                cc.button.onClick.AddPersistentListener(cc.OnClick);

                cc.starsAvailableSprites = Sprites("StarsAvailable", 4);
                cc.starsAwardedSprites = Sprites("StarsAwarded", 4);
                cc.thePrismSprites = Sprites("ThePrism", 2);
                cc.disabledSprite = Sprite("NodeDisabled");
                cc.popupRef = popup;
                cc.animateAppear = Curve(0f, 0f, 0.7f, 1.2f, 1f, 1f);
                cc.animatePulse = Curve(0f, 1f, 0.3f, 1.3f, 1f, 1f);
                cc.UIChallengeBurst = burst;
                cc.UIChallengeShockwave = shockwave;
                cc.textNormal = Color.white;
                cc.textCompleted = new Color(1f, 0.82f, 0f, 1f);
                cc.appear = "NodeAppear";
                cc.starAwarded = "NodeStarAwarded";
            });
        }

        static GameObject BuildPopupPrefab()
        {
            GameObject lbContent = Services.LBContentPrefab();

            return Prefabs.Build("PopUp", p =>
            {
                p.AddComponent<RectTransform>();
                p.AddComponent<CanvasGroup>();
                var pc = p.AddComponent<PopUpController>();

                GameObject level = Node("LevelPanel", p.transform);
                pc.levelPanel = (RectTransform)level.transform;
                pc.levelName = Label("LevelName", level.transform, "");
                pc.star1 = (RectTransform)Node("Star1", level.transform, typeof(Image)).transform;
                pc.star2 = (RectTransform)Node("Star2", level.transform, typeof(Image)).transform;
                pc.star3 = (RectTransform)Node("Star3", level.transform, typeof(Image)).transform;
                pc.starSprites = Sprites("PopupStar", 2);
                pc.starCollected = new Color(1f, 0.82f, 0f, 1f);
                pc.starUncollected = new Color(1f, 1f, 1f, 0.3f);
                pc.format = (RectTransform)Label("Format", level.transform, "").transform;
                pc.bestLabel = Label("BestLabel", level.transform, "Best").gameObject;
                pc.best = (RectTransform)Label("Best", level.transform, "").transform;

                pc.actionButton = Button("PlayButton", level.transform, "", pc.ActionButtonCallback);
                pc.hackButton = Button("HackButton", level.transform, "", pc.HackButtonCallback);
                pc.hackElements = new List<GameObject> { pc.hackButton.gameObject };
                pc.secretButton = Button("SecretButton", level.transform, "", pc.SecretButtonCallback);
                pc.secretButtonFeedback = pc.secretButton.gameObject.AddComponent<FeedbackPulse>();
                pc.secretButtonFeedback.affectImage = true;
                pc.quarantineElements = new List<GameObject> { Label("QuarantineNote", level.transform, "XXXX").gameObject };
                pc.quarantineHideElements = new List<GameObject>();
                GameObject success = Node("SuccessFeedback", level.transform, typeof(Image));
                success.AddComponent<FeedbackPulse>().affectImage = true;
                pc.successFeedback = success;

                GameObject board = Node("LeaderboardPanel", p.transform);
                pc.leaderboardPanel = (RectTransform)board.transform;
                pc.LBContainer = Node("LBContainer", board.transform);
                pc.LBContentRef = lbContent;
                Button("SocialButton", board.transform, "Leaderboard", pc.SocialButtonCallback);

                pc.upSound = "PopupUp";
                pc.downSound = "PopupDown";
            });
        }

        static void BuildCreditsView(Transform nav)
        {
            GameObject view = View(GameManager.creditsView, nav);
            var credits = view.AddComponent<CreditsUIController>();
            GameObject scroll = Node("ScrollView", view.transform, typeof(ScrollRect));
            Label("Text", scroll.transform, "Credits");
            credits.scrollRect = scroll.GetComponent<ScrollRect>();
            Button("BackButton", view.transform, "Back", credits.BackButtonCallback);
        }

        static void BuildCutsceneView(Transform nav)
        {
            GameObject view = View("CutsceneUI", nav, false);
            var cutscenes = view.AddComponent<CutsceneUIController>();

            GameObject background = Node("Background", view.transform, typeof(Image));
            background.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.6f);
            background.GetComponent<Image>().enabled = false;
            background.AddComponent<ImageFadeInOut>().transitionTime = 0.2f;

            Node("ActorParent", view.transform);
            Transform anchors = Node("ActorAnchors", view.transform).transform;
            string[] positions = { "OffLeft", "Left", "Center", "Right", "OffRight" };
            for (int i = 0; i < positions.Length; i++)
                Placed(positions[i], anchors, new Vector2(-300f + 630f * i, -200f), Vector2.zero);

            cutscenes.actorPrefabsRefs = new List<GameObject> { null, Actor("Mother"), Actor("Rogue") };

            // Taps anywhere move the dialogue on (input 0); the two answer buttons give 1 and 2.
            GameObject box = Node("DialogueBox", view.transform, typeof(CanvasGroup));
            var dialogue = box.AddComponent<DialogueBox>();
            Button("ContinueButton", view.transform, "", dialogue.OnPlayerInput, 0);
            box.transform.SetAsLastSibling();

            GameObject panel = Node("Panel", box.transform, typeof(Image));
            var pulse = panel.AddComponent<FeedbackPulse>();
            pulse.affectImage = true;
            pulse.disableIfInvisible = false;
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
