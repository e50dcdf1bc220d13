using System.Collections.Generic;
using System.Linq;
using Host;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // The story jobs (7, 8 and 10): cutscenes through the CutsceneUI view, their replay rules,
    // question branches and coin callbacks, the binary quiz, and the tutorial level; every scene has its lines.
    public class StoryTests : HostTest
    {
        const string Box = Nav + "CutsceneUI/DialogueBox/";

        public StoryTests() : base("story") { }

        static Typer Typer => ScriptRunner.Find(Box + "Text").GetComponent<Typer>();

        // The next dialogue line, once typed (the cursor and colour tags left out).
        static string NextLine(float within = 10f)
        {
            RunUntil(() => CutsceneView.activeSelf && Typer.active, within);
            RunUntil(() => !Typer.active, 10f);
            return System.Text.RegularExpressions.Regex.Replace(Typer.GetText(), "<[^>]*>", "").TrimEnd('▒');
        }

        static void Play(string scene) =>
            CutsceneManager.instance.StartCoroutine(CutsceneManager.instance.ForceCutscene(scene));

        [Fact]
        public void TheMapWelcomePlaysLineByLineIsSavedAsPlayedAndIsNotReplayedAfterARestart()
        {
            BootAndRunOneSecond();
            PickEnglish();
            Click(Nav + "TitleUI/PlayButton");

            // ChTut_Welcome (replay rule Never): Mother slides in, each line typed, a tap moves on.
            Assert.Equal("Welcome to the galaxy map.", NextLine());
            GameObject mother = ScriptRunner.Find(Nav + "CutsceneUI/ActorParent/Mother(Clone)");
            Assert.Equal("Idle", mother.GetComponent<ActorAnimator>().state);
            Engine.Run(0.5f);
            Click(Nav + "CutsceneUI/ContinueButton");
            Assert.Equal("Tap a lit node to see its challenge, then press Play.", NextLine());
            Engine.Run(0.5f);
            Click(Nav + "CutsceneUI/ContinueButton");
            RunUntil(() => !CutsceneView.activeSelf, 5f);
            Assert.Null(GameObject.Find(Nav + "CutsceneUI/ActorParent/Mother(Clone)"));
            Assert.True(PlayerData.instance.GetCutsceneReplayInfo()[5]);
            Engine.Run(6f); // the map's delayed save

            BootAndRunOneSecond();
            Click(Nav + "TitleUI/PlayButton");
            Engine.Run(6f);
            Assert.Equal(GameManager.GameState.GalaxyMap, GameManager.instance.GetGameState());
            Assert.False(CutsceneView.activeSelf);
            Assert.True(PlayerData.instance.GetCutsceneReplayInfo()[5]);
        }

        [Fact]
        public void EverySceneCutsceneManagerCanBuildHasAllItsLines()
        {
            BootAndRunOneSecond();
            int scenes = 0;
            foreach (var factory in typeof(CutsceneManager).GetMethods(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static))
            {
                if (factory.ReturnType != typeof(Cutscene) || factory.GetParameters().Length > 0) continue;
                var scene = (Cutscene)factory.Invoke(null, null); // a missing line throws here
                foreach (var line in scene.events.OfType<Cutscene.ActionDialogue>().SelectMany(d => d.actions).Cast<Cutscene.DialogueElement>())
                    Assert.True(GameManager.GetString(line.key) != line.key, factory.Name + " shows " + line.key);
                scenes++;
            }
            Assert.True(scenes > 100);
        }

        [Fact]
        public void AQuestionShowsTwoAnswersAndFollowsTheBranchChosen()
        {
            BootAndRunOneSecond();
            // A scene with no events opens and closes the view; the next scene still plays.
            var ui = CutsceneView.GetComponent<CutsceneUIController>();
            CutsceneManager.instance.StartCoroutine(ui.StartCutscene(new Cutscene()));
            RunUntil(() => !CutsceneView.activeSelf, 2f);

            var yes = new Cutscene.ActionDialogue(new List<string> { "Tutorial1Outro_00" }) { endAfterThisEvent = true };
            var no = new Cutscene.ActionDialogue(new List<string> { "Tutorial1Outro_01" }) { endAfterThisEvent = true };
            var question = new Cutscene.ActionQuestion(new List<string> { "Tutorial1Intro_00" });
            question.SetNexts(yes, no);
            var scene = new Cutscene();
            scene.setup.actors.Add(new Cutscene.ActorInfo(Cutscene.ActorId.Mother, Cutscene.ActorPos.Left, Cutscene.ActorExpression.Happy));
            scene.events.AddRange(new Cutscene.BaseEvent[] { question, yes, no });
            CutsceneManager.instance.StartCoroutine(ui.StartCutscene(scene));

            Assert.Equal("This is your first race.", NextLine());
            RunUntil(() => GameObject.Find(Box + "Button2") != null, 2f);
            Assert.Equal("Yes", ScriptRunner.Print(Box + "Button1/Text"));
            Assert.Equal("No", ScriptRunner.Print(Box + "Button2/Text"));
            Click(Nav + "CutsceneUI/ContinueButton"); // a tap elsewhere does not answer
            Assert.NotNull(GameObject.Find(Box + "Button2"));

            Click(Box + "Button2");
            Assert.Equal("Back to the map: the next challenge is open.", NextLine());
            FinishCutscenes(waitToStart: 0f, maxTaps: 40, tapEvery: 0.4f, settle: 0f);
        }

        [Fact]
        public void ACoinCallbackRaisesTheTotalWhichTheCounterCountsUpTo()
        {
            BootAndRunOneSecond();
            Assert.Equal("0", ScriptRunner.Print(Nav + "CoinUI/Coins"));
            Play("C03_GalaxyUI_OnReturn"); // Mother's line, then 50 coins
            Assert.Equal("That earns you a few more coins.", NextLine());
            FinishCutscenes(waitToStart: 0f, maxTaps: 40, tapEvery: 0.4f, settle: 0f);
            Assert.Equal(50, StoryManager.instance.GetStoryInfo().coins);
            RunUntil(() => ScriptRunner.Print(Nav + "CoinUI/Coins") == "50", 5f);

            Engine.Run(6f); // the delayed save
            BootAndRunOneSecond();
            Assert.Equal(50, StoryManager.instance.GetStoryInfo().coins);
            Assert.Equal("50", ScriptRunner.Print(Nav + "CoinUI/Coins"));

            // A new total while the count still runs: the counter ends on the newer one.
            StoryManager.instance.AwardCoins(2000);
            Engine.Run(1.5f);
            StoryManager.instance.AwardCoins(10);
            Engine.Run(8f);
            Assert.Equal("2060", ScriptRunner.Print(Nav + "CoinUI/Coins"));
        }

        // The typer alone: a finished line's callback may start the next line with its own
        // callback, which is reported too, at the normal speed again after a slow line; text forced
        // after the typing stays under the blinking cursor.
        [Fact]
        public void ATypersCallbackCanStartTheNextLineAndForcedTextStays()
        {
            BootAndRunOneSecond();
            var go = new GameObject("Typer");
            var text = go.AddComponent<TMPro.TextMeshProUGUI>();
            var typer = go.AddComponent<Typer>();
            bool second = false;
            typer.StartTyper("Slow.", Cutscene.DialogueDeliverySpeed.Slow,
                () => typer.StartTyper("Next.", Cutscene.DialogueDeliverySpeed.Normal, () => second = true));
            RunUntil(() => second, 5f);
            Assert.Equal(20, typer.charsPerSecond);

            typer.ForceUpdateText("Forced.");
            Engine.Run(1f);
            Assert.StartsWith("Forced.", text.text);
        }

        // A story quiz offers no Leave and ends only when solved; a rogue hack from the map can be
        // left, which sets no bit (its solve is GalaxyTests').
        [Fact]
        public void AStoryQuizEndsOnlyWhenSolvedAndARogueHackCanBeLeftWithNoBit()
        {
            BootAndRunOneSecond();
            const string Quiz = Nav + "BinaryUI/";
            BinaryUIController.Mode mode = BinaryUIController.Mode.boolQuiz_XOR_AND;
            CutsceneManager.instance.StartCoroutine(CutsceneManager.instance.RunQuiz(null, (int)mode, null));
            RunUntil(() => GameObject.Find(Quiz + "Question") != null, 1f);
            Assert.Equal("1 AND 1 = ?", ScriptRunner.Print(Quiz + "Question"));
            Click(Quiz + "Bit1");
            Assert.Equal("1 XOR 1 = ?", ScriptRunner.Print(Quiz + "Question"));
            Click(Quiz + "Bit1"); // wrong: the quiz starts over
            Assert.Equal("1 AND 1 = ?", ScriptRunner.Print(Quiz + "Question"));
            Assert.False(Pointer.Click(ScriptRunner.Find(Quiz + "QuitButton")));
            foreach (int bit in new[] { 1, 0, 0, 1 })
                Click(Quiz + "Bit" + bit);
            RunUntil(() => GameObject.Find(Quiz + "Question") == null, 1f);
            Assert.True(StoryManager.instance.GetStoryInfo().quizCompletion.Get((int)mode));

            PickEnglish();
            Click(Nav + "TitleUI/PlayButton");
            FinishCutscenes(); // the map's welcome
            GalaxyUIController galaxy = Object.FindObjectOfType<GalaxyUIController>();
            galaxy.StartCoroutine(galaxy.DisplayQuiz(BinaryUIController.Mode.Hack1));
            RunUntil(() => GameObject.Find(Quiz + "Question") != null, 1f);
            Click(Quiz + "QuitButton");
            RunUntil(() => GameObject.Find(Quiz + "Question") == null, 1f);
            Assert.False(StoryManager.instance.GetStoryInfo().quizCompletion.Get((int)BinaryUIController.Mode.Hack1));
        }

        static bool Shown(string path) => GameObject.Find(Hud + "Tutorial/" + path) != null;

        [Fact]
        public void TheTutorialGuidesLeftRightAndBrakeThenHintsUntilThePlayerFlysThroughTheExit()
        {
            BootAndRunOneSecond();
            PlayerData.instance.SetRenderConfig(renrovan.RenderSettings.GetDefaultRenderConfig());
            GameManager.instance.RequestLoadChallenge(0);
            ClickWhenReady(Hud + "ObjectiveUI/Buttons/Begin", 10f);
            Assert.Null(GameObject.Find("Track"));

            // Materialise, then the left and right panes: each side held 0.9 s with thrust.
            RunUntil(() => Shown("LeftHint") && Shown("RightHint"), 10f);
            Hold("TurnLeft");
            RunUntil(() => !Shown("LeftHint"), 3f);
            Let("TurnLeft");
            Assert.True(Shown("RightHint"));
            Hold("TurnRight");
            RunUntil(() => !Shown("RightHint"), 3f);
            Let("TurnRight");

            // Brake: both held (no thrust) for 1.35 s.
            RunUntil(() => Shown("BrakeHint"), 4f);
            Hold("TurnLeft");
            Hold("TurnRight");
            RunUntil(() => !Shown("BrakeHint"), 3f);
            Let("TurnLeft");
            Let("TurnRight");

            // The exit appears with Mother's line; time stands still while she speaks.
            Assert.Equal("Well done. Now find the exit: it sends out rings, so fly toward them.", NextLine());
            Assert.Equal(0f, Time.timeScale);
            Assert.NotNull(GameObject.Find("TutorialExit"));
            FinishCutscenes(waitToStart: 0f, maxTaps: 40, tapEvery: 0.4f, settle: 0f);

            // Twenty seconds on, the first hint.
            Assert.Equal("The exit is close. Follow the rings.", NextLine(25f));
            FinishCutscenes(waitToStart: 0f, maxTaps: 40, tapEvery: 0.4f, settle: 0f);

            // Steer for the exit until the challenge ends and the map is back.
            Transform exit = GameObject.Find("TutorialExit").transform;
            Rigidbody2D body = GameManager.instance.player.GetComponent<Rigidbody2D>();
            string held = null;
            RunUntil(() =>
            {
                if (GameManager.instance.GetGameState() != GameManager.GameState.InGame) return true;
                if (CutsceneView.activeSelf) { FinishCutscenes(waitToStart: 0f, maxTaps: 40, tapEvery: 0.4f, settle: 0f); return false; }
                if (!exit) return false;
                Vector2 to = exit.position - GameManager.instance.player.transform.position;
                float side = body.velocity.x * to.y - body.velocity.y * to.x;
                string want = Vector2.Angle(body.velocity, to) < 8f ? null : side > 0f ? "TurnLeft" : "TurnRight";
                if (want != held)
                {
                    if (held != null) Let(held);
                    if (want != null) Hold(want);
                    held = want;
                }
                return false;
            }, 120f);
            RunUntil(() => GameManager.instance.GetGameState() == GameManager.GameState.GalaxyMap, 10f);
            Assert.True(PlayerData.instance.GetChallengeDataRecord(0).isComplete);
            Assert.Equal(1f, Time.timeScale);
        }
    }
}
