// The editor's part for the galaxy map: the GalaxyUI view as the scene holds it (the scroll content
// with a ChallengeMarker per table row, the file and talk markers, the unlock line with its chapter
// decorations and access-level label, the link lines), and the prefabs the map clones (challenge
// node, popup with its leaderboard list, file/talk node, file popup, bursts and shockwaves).
using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using static Host.FrontEndUi;

namespace Host
{
    /// <summary>
    /// Builds the GalaxyUI view and the prefabs its controller clones. The position helpers are
    /// public so other host code can place things against the same layout.
    /// </summary>
    public static class Galaxy
    {
        /// <summary>
        /// NodePos steps x by this spacing from 140 for ids 1 and up. TalkPos adds half of it, so a
        /// talk lands midway between two challenge nodes. The y value repeats -160, 0, 160 as id %
        /// 3 goes 0, 1, 2.
        /// </summary>
        public const float NodeSpacing = 150f;

        /// <summary>
        /// These are the loop counts for BuildMiscMarkers. Talk k = 15 sits after challenge 37 (7 +
        /// 2 * 15), and FileParent sends files to challenges 7 through 35, plus 26 and 41.
        /// </summary>
        public const int Talks = 16, Files = 16;
        // Talk 7 is the rogue's talk (its scene is the rogue's); file 15 is the final file.
        public const int RogueTalk = 7, FinalFile = 15;

        // Where a challenge node sits on the map (x from the content's left edge, y from its middle):
        // the first two within the first visit's reach (the line's firstVisitDist, 150), the rest a
        // step apart.
        public static Vector2 NodePos(int id) => new Vector2(id == 0 ? 60f : 140f + NodeSpacing * (id - 1), (id % 3 - 1) * 160f);

        // Talk k sits above the gap after challenge 7 + 2k; the line reveals it as it passes.
        public static Vector2 TalkPos(int k) => new Vector2(NodePos(7 + 2 * k).x + NodeSpacing / 2f, 330f);

        // The challenge whose level holds file i (its FilePickup index is i; file 3's is in Level_26,
        // host/LevelsHazards.cs); the file node sits beside that challenge's node, linked to it, and
        // shows once collected.
        public static int FileParent(int i) => i == FinalFile ? 41 : i == 3 ? 26 : 7 + 2 * i;

        /// <summary>
        /// Worked example: FilePos(0) has parent 7, and NodePos(7) is (140 + 150 * 6, (7 % 3 - 1) *
        /// 160) = (1040, 0). So the file node sits at (1095, -110), below and to the right of its
        /// challenge.
        /// </summary>
        static Vector2 FilePos(int i) => NodePos(FileParent(i)) + new Vector2(55f, -110f);

        public static void Build(Transform nav)
        {
            // GalaxyUI is created as a ScreenFadeUIView directly through Node, which is the same
            // type FrontEnd's View gives a fading view.
            GameObject view = Node(GameManager.galaxyView, nav, typeof(CUL.UI.ScreenFadeUIView));
            var galaxy = view.AddComponent<GalaxyUIController>();
            var cam = view.AddComponent<CameraController>();
            view.AddComponent<GalaxyEcho>();

            GameObject scroll = Node("ScrollView", view.transform, typeof(ScrollRect));
            GameObject content = Node("Content", scroll.transform);
            var contentRect = (RectTransform)content.transform;
            // Anchoring and pivoting the content at its left-middle makes each child's anchored
            // position count from the left edge and the vertical middle. That is the frame
            // NodePos, TalkPos and FilePos work in.
            contentRect.anchorMin = contentRect.anchorMax = new Vector2(0f, 0.5f);
            contentRect.pivot = new Vector2(0f, 0.5f);
            contentRect.sizeDelta = new Vector2(1920f, 1080f);
            cam.content = contentRect;
            cam.scrollRect = scroll.GetComponent<ScrollRect>();

            // One shockwave prefab is built here and shared by both the challenge control prefab
            // and the misc control prefab below.
            GameObject shockwave = Prefabs.Build("UIChallengeShockwave", p =>
            {
                p.AddComponent<RectTransform>();
                p.AddComponent<LineRenderer>();
                p.AddComponent<UIChallengeShockwave>();
            });

            // These calls set the sibling order under Content: the unlock line first, then the
            // challenge markers, then the talk and file markers, then FancyLines. A later UI
            // sibling draws over an earlier one, so the markers cover the line.
            UnlockLine line = BuildUnlockLine(content.transform, galaxy);
            BuildChallengeMarkers(content.transform, galaxy);
            BuildMiscMarkers(content.transform, galaxy);

            var fancy = Node("FancyLines", content.transform).AddComponent<FancyLines>();
            // FancyLines gets its own material on the UI/Default shader, named FancyLines, and a
            // fade-in curve from 0 to 1.
            fancy.mat = new Material(Shader.Find("UI/Default")) { name = "FancyLines" };
            fancy.fadeIn = Curve(0f, 0f, 1f, 1f);

            galaxy.scrollContentRef = content;
            galaxy.unlockLineRef = line.gameObject;
            // The popup anchors sit at x 0 on the content: 200 above the middle for challenge
            // popups and 200 below it for file popups.
            galaxy.popupPos = Placed("PopupPos", content.transform, new Vector2(0f, 200f), Vector2.zero);
            galaxy.filePopupPos = Placed("FilePopupPos", content.transform, new Vector2(0f, -200f), Vector2.zero);
            // The control prefabs are stored on the controller only. The markers built earlier get
            // just the controller reference, not these prefabs.
            galaxy.challengeControlRef = BuildChallengeControlPrefab(shockwave);
            galaxy.miscControlRef = BuildMiscControlPrefab(galaxy, shockwave);

            // The map's heading says whether the story has been seen through.
            GameObject status = Node("StoryStatus", view.transform);
            var storyComplete = status.AddComponent<SetActiveBasedOnStoryComplete>();
            storyComplete.activeIfIncomplete = new List<GameObject> { Label("StoryIncomplete", status.transform, "Galaxy").gameObject };
            storyComplete.activeIfComplete = new List<GameObject> { Label("StoryComplete", status.transform, "Galaxy restored").gameObject };

            // The busy overlay is half-alpha black with its Image disabled at the start. It is
            // exposed as screenBusy with a 0.2 second fade.
            GameObject busy = Node("BusyOverlay", view.transform, typeof(Image));
            busy.GetComponent<Image>().color = new Color(0f, 0f, 0f, 0.5f);
            busy.GetComponent<Image>().enabled = false;
            galaxy.screenBusy = busy.AddComponent<ImageFadeInOut>();
            galaxy.screenBusy.transitionTime = 0.2f;

            galaxy.backButton = Button("BackButton", view.transform, "Back", galaxy.BackButtonCallback).gameObject;
        }

        static void BuildChallengeMarkers(Transform content, GalaxyUIController galaxy)
        {
            // One marker is built per row of the Google2u challenges table, named Marker00,
            // Marker01 and so on through the 00 format.
            int rows = Google2u.Challenges.Instance.Rows.Count;
            var story = UnityEngine.Object.FindObjectOfType<StoryManager>(); // not awake yet: its chapter bounds
            for (int id = 0; id < rows; id++)
            {
                GameObject m = Placed(string.Format("Marker{0:00}", id), content, NodePos(id), new Vector2(96f, 96f));
                var marker = m.AddComponent<ChallengeMarker>();
                // The cast relies on rowIds values matching row indices, since id is the loop
                // index.
                marker.challengeNumber = (Google2u.Challenges.rowIds)id;
                marker.galaxyUIController = galaxy;
                // The node's chapter; the last node of a chapter holds the unlock line.
                marker.availableChapter = story.GetChapterOfChallengeID(id);
                // The StoryManager must be found, because a null here would throw at the first
                // GetChapterOfChallengeID. Only an id equal to entry [chapter, 1] sets
                // impedeUnlockline; every other id leaves it false.
                marker.impedeUnlockline = id == story.ChapterBounds[(int)marker.availableChapter, 1];
                // Ids 16 and 38 get special appearances; all other markers keep the field's
                // default.
                if (id == 16) marker.challengeAppearance = ChallengeControl.ChallengeAppearance.SecurityNexus;
                if (id == 38) marker.challengeAppearance = ChallengeControl.ChallengeAppearance.ThePrism;
                // The first node points itself out; the second opens once the first is done.
                marker.showInteractionHint = id == 0;
                // Only id 1 is given a prerequisite; every other marker keeps its default.
                if (id == 1) marker.prerequisiteChallengeUnlock = 0;
                // Story cinematics are played once.
                marker.replayable = Google2u.Challenges.Instance.Rows[id]._RaceFormat != (int)ChallengeManager.RaceFormat.Cinematic;
            }
        }

        static void BuildMiscMarkers(Transform content, GalaxyUIController galaxy)
        {
            // Talk markers are 64 by 64, smaller than the 96 challenge nodes, and are named
            // TalkMarker00 through TalkMarker15. Only k = 7 is flagged as the rogue's talk.
            for (int k = 0; k < Talks; k++)
            {
                MiscMarker m = Placed(string.Format("TalkMarker{0:00}", k), content, TalkPos(k), new Vector2(64f, 64f)).AddComponent<MiscMarker>();
                m.galaxyUIController = galaxy;
                m.controlType = MiscControl.ControlType.TalkNode;
                m.id = k;
                m.rogueTalk = k == RogueTalk;
            }
            for (int i = 0; i < Files; i++)
            {
                // Each file marker records its parent challenge from FileParent, the same value
                // FilePos placed it by, so a file's position and its parent link always agree.
                MiscMarker m = Placed(string.Format("FileMarker{0:00}", i), content, FilePos(i), new Vector2(64f, 64f)).AddComponent<MiscMarker>();
                m.galaxyUIController = galaxy;
                m.controlType = MiscControl.ControlType.FileNode;
                m.id = i;
                m.parentChallenge = FileParent(i);
                m.finalFile = i == FinalFile;
            }
        }

        static UnlockLine BuildUnlockLine(Transform content, GalaxyUIController galaxy)
        {
            // The line starts at the content's origin and is 8 wide and 1080 tall.
            GameObject go = Placed("UnlockLine", content, Vector2.zero, new Vector2(8f, 1080f));
            var line = go.AddComponent<UnlockLine>();
            line.controller = galaxy;
            // Root carries a CanvasGroup, and the six chapter decorations and the access label all
            // hang under it.
            line.root = Node("Root", go.transform, typeof(CanvasGroup));
            line.tutorialRoot = Decoration(line.root, "Tutorial", new Color(0.3f, 0.9f, 1f));
            line.introRoot = Decoration(line.root, "Intro", new Color(0.3f, 1f, 0.5f));
            line.expansionRoot = Decoration(line.root, "Expansion", new Color(1f, 0.75f, 0.2f));
            line.quarantineRoot = Decoration(line.root, "Quarantine", new Color(1f, 0.2f, 0.8f));
            line.systemFailureRoot = Decoration(line.root, "SystemFailure", new Color(0.6f, 1f, 0.2f));
            line.epilogueRoot = Decoration(line.root, "Epilogue", Color.white);

            // The access-level label starts empty and pulses its text through FeedbackPulse.
            TextMeshProUGUI access = Label("AccessLevel", line.root.transform, "");
            access.gameObject.AddComponent<FeedbackPulse>().affectText = true;
            access.gameObject.AddComponent<UnlockLineAccessLevelText>();

            line.starFalloff = Curve(0f, 1f, 300f, 0f);
            line.stepVSPitch = Curve(0f, 0.8f, 2000f, 1.4f);
            line.stepVSVol = Curve(0f, 0f, 200f, 1f);
            line.lastPosCol = new Color(0f, 1f, 1f, 1f);
            line.starAwarded = "UnlockLineStar";
            line.unlockLineMoving = "UnlockLineMoving";
            // The line's last-position marker is a separate prefab made of a RectTransform, an
            // Image and a UIUnlockLineLastPos.
            line.unlockLineLastPos = Prefabs.Build("UnlockLineLastPos", p =>
            {
                p.AddComponent<RectTransform>();
                p.AddComponent<Image>();
                p.AddComponent<UIUnlockLineLastPos>();
            });
            return line;
        }

        // A chapter's look of the line: its beam and the chapter's name on it.
        static GameObject Decoration(GameObject root, string chapter, Color colour)
        {
            // Each decoration is a node named after its chapter, holding a coloured Beam image and
            // a Name label with the chapter's text. The node is returned so UnlockLine can hold it
            // in the matching field.
            GameObject d = Node(chapter, root.transform);
            Node("Beam", d.transform, typeof(Image)).GetComponent<Image>().color = colour;
            Label("Name", d.transform, chapter);
            return d;
        }

        /// <summary>
        /// Map bursts live one second and carry FXPSpawnBurst, unlike PrefabsRace.Burst, which adds
        /// only a ParticleSystem.
        /// </summary>
        static GameObject Burst(string name) => Prefabs.Build(name, p =>
        {
            p.AddComponent<RectTransform>();
            // MainModule is a struct, but in Unity it writes through to its particle system, so
            // setting startLifetime on this copy changes the prefab's system.
            ParticleSystem.MainModule main = p.AddComponent<ParticleSystem>().main;
            main.startLifetime = 1f;
            p.AddComponent<FXPSpawnBurst>();
        });

        static GameObject BuildChallengeControlPrefab(GameObject shockwave)
        {
            // The burst and the popup are built before the control prefab, so the control holds
            // references to separate prefabs rather than to its own children.
            GameObject burst = Burst("UIChallengeBurst");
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
                cc.leaderboardGlow.gameObject.AddComponent<LeaderboardGlowAnimator>();
                cc.rogueGlow = Node("RogueGlow", container.transform).AddComponent<Image>();
                cc.crown = Node("Crown", container.transform).AddComponent<Image>();
                // The Text and the Button sit on the control's root, outside ButtonContainer, so
                // the container's CanvasGroup does not cover them.
                cc.text = Label("Text", p.transform, "");
                cc.button = Node("Button", p.transform, typeof(Image)).AddComponent<Button>();
                cc.button.onClick.AddPersistentListener(cc.OnClick);

                // The sprite sets have four entries each for stars available and stars awarded,
                // and two for ThePrism; NodeDisabled is a single sprite.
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
                // Completed text uses the same gold, (1, 0.82, 0), as the popup's collected stars.
                cc.textCompleted = new Color(1f, 0.82f, 0f, 1f);
                cc.appear = "NodeAppear";
                cc.starAwarded = "NodeStarAwarded";
            });
        }

        static GameObject BuildPopupPrefab()
        {
            // The leaderboard content prefab is built once, before the popup, so every popup clone
            // shares the same LBContentRef.
            GameObject lbContent = Services.LBContentPrefab();

            return Prefabs.Build("PopUp", p =>
            {
                p.AddComponent<RectTransform>();
                p.AddComponent<CanvasGroup>();
                var pc = p.AddComponent<PopUpController>();

                GameObject level = Node("LevelPanel", p.transform);
                pc.levelPanel = (RectTransform)level.transform;
                pc.levelName = Label("LevelName", level.transform, "");
                // The three stars are Image nodes that share starSprites (two entries) and the
                // collected and uncollected colours set below.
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
                // The hack elements are just the hack button. Quarantine shows the note label and
                // hides the Best label.
                pc.hackElements = new List<GameObject> { pc.hackButton.gameObject };
                pc.secretButton = Button("SecretButton", level.transform, "", pc.SecretButtonCallback);
                pc.secretButtonFeedback = pc.secretButton.gameObject.AddComponent<FeedbackPulse>();
                pc.secretButtonFeedback.affectImage = true;
                pc.quarantineElements = new List<GameObject> { Label("QuarantineNote", level.transform, "XXXX").gameObject };
                pc.quarantineHideElements = new List<GameObject> { pc.bestLabel };
                GameObject success = Node("SuccessFeedback", level.transform, typeof(Image));
                success.AddComponent<FeedbackPulse>().affectImage = true;
                pc.successFeedback = success;

                // The leaderboard panel holds an empty LBContainer beside the level panel, plus a
                // social button wired to SocialButtonCallback.
                GameObject board = Node("LeaderboardPanel", p.transform);
                pc.leaderboardPanel = (RectTransform)board.transform;
                pc.LBContainer = Node("LBContainer", board.transform);
                pc.LBContentRef = lbContent;
                Button("SocialButton", board.transform, "Leaderboard", pc.SocialButtonCallback);

                pc.upSound = "PopupUp";
                pc.downSound = "PopupDown";
            });
        }

        static ImageColourCycler Cycler(Transform parent, string name, Color a, Color b)
        {
            var grad = new Gradient();
            // The colour keys go a, then b at halfway, then a again, so each cycle ends on the
            // colour it starts with and loops without a jump. Alpha stays at 1 throughout.
            grad.SetKeys(new[] { new GradientColorKey(a, 0f), new GradientColorKey(b, 0.5f), new GradientColorKey(a, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            var cycler = Node(name, parent, typeof(Image)).AddComponent<ImageColourCycler>();
            cycler.grad = grad;
            cycler.playbackSpeed = 0.5f;
            // Cyclers are created disabled and set to half playback speed.
            cycler.enabled = false;
            return cycler;
        }

        static GameObject BuildMiscControlPrefab(GalaxyUIController galaxy, GameObject shockwave)
        {
            GameObject filePopup = BuildFilePopupPrefab();
            GameObject fileReveal = Burst("FileReveal");
            GameObject talkReveal = Burst("TalkReveal");

            return Prefabs.Build("MiscControl", p =>
            {
                p.AddComponent<RectTransform>();
                p.AddComponent<CanvasGroup>();
                var mc = p.AddComponent<MiscControl>();
                GameObject container = Node("ButtonContainer", p.transform, typeof(CanvasGroup));
                mc.buttonContainer = container.GetComponent<CanvasGroup>();
                // There are three glows: the talk glow cycles from white to light blue, the
                // rogue's talk from red to pink, and files from white to gold.
                mc.unusedColCyclerTalk = Cycler(container.transform, "TalkUnusedGlow", Color.white, new Color(0.3f, 0.9f, 1f));
                mc.unusedColCyclerTalkRogue = Cycler(container.transform, "TalkUnusedGlowRogue", Color.red, new Color(1f, 0.5f, 0.5f));
                mc.unusedColCyclerFile = Cycler(container.transform, "FileUnusedGlow", Color.white, new Color(1f, 0.82f, 0f));
                mc.talkImage = Node("TalkImage", container.transform).AddComponent<Image>();
                mc.fileImage = Node("FileImage", container.transform).AddComponent<Image>();
                mc.glowContainer = Node("FinalFileGlow", p.transform, typeof(Image));
                mc.button = Node("Button", p.transform, typeof(Image)).AddComponent<Button>();
                mc.button.onClick.AddPersistentListener(mc.OnClick);

                // In both sprite arrays, index 0 is the unused sprite and index 1 the used one.
                mc.talkSprites = new[] { Sprite("TalkUnused"), Sprite("TalkUsed") };
                mc.fileSprites = new[] { Sprite("FileUnused"), Sprite("FileUsed") };
                mc.rogueCol = Color.red;
                // This is the same appear curve the challenge controls use.
                mc.animateAppear = Curve(0f, 0f, 0.7f, 1.2f, 1f, 1f);
                mc.popupRef = filePopup;
                mc.fileReveal = fileReveal;
                mc.talkReveal = talkReveal;
                mc.UIChallengeShockwaveRef = shockwave;
                mc.fileAppear = "FileAppear";
                mc.talkAppear = "TalkAppear";
                mc.fileAppearSpecial = "FileAppearSpecial";
            });
        }

        // A text the file popup types out (with its garble), by a Typer on the same object.
        static TextMeshProUGUI TypedLabel(string name, Transform parent)
        {
            TextMeshProUGUI t = Label(name, parent, "");
            t.gameObject.AddComponent<Garbler>();
            // Popup text types at 60 characters per second, faster than the 40 the cutscene
            // dialogue uses.
            t.gameObject.AddComponent<Typer>().charsPerSecond = 60;
            return t;
        }

        static GameObject BuildFilePopupPrefab()
        {
            return Prefabs.Build("FilePopUp", p =>
            {
                p.AddComponent<RectTransform>();
                p.AddComponent<CanvasGroup>();
                var fc = p.AddComponent<FileController>();
                fc.headerText = TypedLabel("Header", p.transform);
                GameObject scroll = Node("ScrollView", p.transform, typeof(ScrollRect));
                fc.scrollRect = scroll.GetComponent<ScrollRect>();
                // The file text sits under the ScrollView with the scrollbar. The header sits on
                // the popup's root, so it does not scroll.
                fc.fileText = TypedLabel("Text", scroll.transform);
                fc.scrollbar = Node("Scrollbar", scroll.transform, typeof(Image)).AddComponent<Scrollbar>();
                Button("QuitButton", p.transform, "Close", fc.QuitButtonCallback);
                fc.upSound = "FileUp";
                fc.downSound = "FileDown";
            });
        }
    }
}
