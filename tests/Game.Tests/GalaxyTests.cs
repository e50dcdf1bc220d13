/*
 * Drives the galaxy map end to end through the host. Each test seeds a save through MapWith, often
 * using Reach to mark a run of challenges done, set the chapter and place the unlock line. It then
 * presses keys, clicks scene paths and runs the engine clock, and checks node states, popups and
 * PlayerData. The static helpers read the live map: Misc picks a MiscControl from GalaxyView by
 * type and id, LineOffset gives the unlock line's x, and Interactable looks up a button by its
 * scene path. Map and Nav are path prefixes that Click, ScriptRunner.Find and ScriptRunner.Print
 * all take.
 */
using System.Collections.Generic;
using System.Linq;
using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Game.Tests
{
    // The galaxy map (jobs 2, 9 and 10) on the host's map (host/Galaxy.cs): progress is written the
    // way the game writes it (PlayerData's own API, as a finished race or a file pickup does), saved,
    // and the map read back after a restart.
    public class GalaxyTests : HostTest
    {
        public GalaxyTests() : base("galaxy") { }

        /// <summary>
        /// Single throws when no control, or more than one, has this type and id, so a missing or
        /// doubled node fails the test at the lookup rather than at a later assertion.
        /// </summary>
        static MiscControl Misc(MiscControl.ControlType type, int id) => GalaxyView.miscControls.Single(m => m.controlType == type && m.id == id);
        /// <summary>
        /// Gives the anchored x of the unlock line's RectTransform, on the same axis as
        /// Galaxy.NodePos and Galaxy.TalkPos, which the tests compare it with.
        /// </summary>
        static float LineOffset => ((RectTransform)GalaxyView.unlockLineRef.transform).anchoredPosition.x;
        static bool Interactable(string path) => ScriptRunner.Find(path).GetComponent<Button>().interactable;

        static void Reach(PlayerData data, StoryManager.Chapter chapter, int lastDone, float offset)
        {
            // Marks challenges 0 through lastDone inclusive as done, with one star and a 30 second
            // time, so lastDone 28 writes 29 completions. It then writes the changed chapter back
            // through SetStoryData and puts the unlock line at offset.
            for (int id = 0; id <= lastDone; id++) data.SetChallengeCompletion(id, 1, 30f);
            StoryManager.StoryInfo info = data.GetStoryData();
            info.chapter = chapter;
            data.SetStoryData(info);
            data.SetUnlockLineOffset(offset);
        }

        [Fact]
        public void StarsFromAFinishedRaceMoveTheLineUnlockTheNextNodePayCoinsAndAreSaved()
        {
            // Only challenge 0 is done, with one star, so the first checks expect node 1 open and
            // node 2 still locked.
            MapWith(data => data.SetChallengeCompletion(0, 1, 20f));
            float start = LineOffset;
            Assert.Equal(ChallengeControl.ButtonStateEnum.unlocked, Node(1).buttonState);
            Assert.Equal(ChallengeControl.ButtonStateEnum.locked, Node(2).buttonState);

            // Out to the title; challenge 1 is finished with two stars, recorded as ChallengeManager
            // records a finished race; back on the map the stars are spent.
            Keys.Press(KeyCode.Escape);
            Engine.Run(1f);
            // The completion is recorded while the title is up, so the map sees the new stars only
            // when PlayButton reopens it.
            PlayerData.instance.SetChallengeCompletion(1, 2, 25f, true);
            Click(Nav + "TitleUI/PlayButton");
            Engine.Run(2f);
            FinishCutscenes();
            FinishCutscenes();

            float offset = LineOffset;
            // Two stars must carry the line past node 2 but not past node 3; if they do not, the
            // message gives both the new and the starting offset.
            Assert.True(offset > Galaxy.NodePos(2).x && offset < Galaxy.NodePos(3).x, "line at " + offset + " from " + start);
            Assert.Equal(ChallengeControl.ButtonStateEnum.completed2, Node(1).buttonState);
            Assert.Equal(ChallengeControl.ButtonStateEnum.unlocked, Node(2).buttonState);
            Assert.Equal(ChallengeControl.ButtonStateEnum.locked, Node(3).buttonState);
            Assert.Empty(PlayerData.instance.GetUnlockLineInfo().unhandledAwardedStars);
            Assert.Equal(10, StoryManager.instance.GetStoryInfo().coins);
            Assert.Equal("10", ScriptRunner.Print(Nav + "CoinUI/Coins"));

            // Six more seconds run before the process restarts through Boot.Start. Reading the
            // same line offset and coin count afterwards shows both reached the save.
            Engine.Run(6f);
            Boot.Start();
            Engine.Run(1f);
            Assert.Equal(offset, PlayerData.instance.GetUnlockLineInfo().offset);
            Assert.Equal(10, StoryManager.instance.GetStoryInfo().coins);
            // Beside the map the counter shows them.
            Click(Nav + "TitleUI/PlayButton");
            Engine.Run(2f);
            // Alpha 1 on the CoinUI group means the counter is fully shown beside the reopened
            // map.
            Assert.Equal(1f, ScriptRunner.Find(Nav + "CoinUI").GetComponent<CanvasGroup>().alpha);
        }

        [Fact]
        public void ARogueNodesPlayButtonStaysOffUntilItsHackQuizIsSolved()
        {
            // Challenges 0 to 28 are done in the Expansion chapter and the line is 20 units past
            // node 29, so node 29 opens.
            MapWith(data => Reach(data, StoryManager.Chapter.Expansion, 28, Galaxy.NodePos(29).x + 20f));
            Assert.Equal(ChallengeControl.ButtonStateEnum.unlocked, Node(29).buttonState);

            Click(Map + "Challenge29Button");
            FinishCutscenes();
            string panel = Map + "Challenge29/PopUp(Clone)/LevelPanel/";
            // Before the hack only HackButton can be pressed, and PlayButton stays off even after
            // the quiz screen appears.
            Assert.False(Interactable(panel + "PlayButton"));
            Assert.True(Interactable(panel + "HackButton"));

            // The hack: the rogue's intro, then quiz Hack1 (row 29's RogueMode 1 + 3).
            Click(panel + "HackButton");
            FinishCutscenes();
            Assert.True(ScriptRunner.Find(Nav + "BinaryUI").activeSelf);
            Assert.False(Interactable(panel + "PlayButton"));
            foreach (int bit in new[] { 0, 1, 0 }) // 1 XOR 0 XOR 1, NOT 0 AND 1, 0 OR NOT 1
                Click(Nav + "BinaryUI/Bit" + bit);
            FinishCutscenes();

            // The quiz result is stored as a bit of quizCompletion at Hack1's index. Solving it
            // swaps the buttons: PlayButton turns on, and HackButton turns off and is relabelled
            // Hacked.
            Assert.True(StoryManager.instance.GetStoryInfo().quizCompletion.Get((int)BinaryUIController.Mode.Hack1));
            Assert.True(Interactable(panel + "PlayButton"));
            Assert.False(Interactable(panel + "HackButton"));
            Assert.Equal("Hacked", ScriptRunner.Print(panel + "HackButton/Text"));
        }

        [Fact]
        public void ACollectedFileIsReadOnItsNodeAndThenMarkedUsed()
        {
            // File 0 lies in challenge 7's level; collected as FilePickup records it.
            MapWith(data =>
            {
                // Challenges 0 to 7 are done in Intro and the line sits exactly at node 8; file 0
                // is marked collected, file 1 is not.
                Reach(data, StoryManager.Chapter.Intro, 7, Galaxy.NodePos(8).x);
                data.SetFileCollected(0);
            });
            MiscControl file = Misc(MiscControl.ControlType.FileNode, 0), other = Misc(MiscControl.ControlType.FileNode, 1);
            // The collected file's node is open while the other stays hidden: fully transparent
            // and not clickable.
            Assert.Equal(MiscControl.State.unlocked, file.state);
            Assert.Equal(MiscControl.State.hidden, other.state);
            Assert.Equal(0f, other.GetComponent<CanvasGroup>().alpha);
            Assert.False(other.button.interactable);
            Assert.False(PlayerData.instance.GetFileUsed(0));

            Click(Map + "File00/Button");
            // The file counts as used as soon as its popup opens, before it is closed. The header
            // numbers files from one, so file 0 shows as File 1.
            Engine.Run(3f);
            Assert.True(PlayerData.instance.GetFileUsed(0));
            Assert.Contains("File 1", ScriptRunner.Print(Map + "File00/FilePopUp(Clone)/Header"));
            Assert.Contains("Recovered file 1", ScriptRunner.Print(Map + "File00/FilePopUp(Clone)/ScrollView/Text"));

            Click(Map + "File00/FilePopUp(Clone)/QuitButton");
            // Once closed, the popup object is gone within 1.5 seconds, and the node switches to
            // its used state and the FileUsed sprite.
            Engine.Run(1.5f);
            Assert.Null(GameObject.Find(Map + "File00/FilePopUp(Clone)"));
            Assert.Equal(MiscControl.State.used, file.state);
            Assert.Equal("FileUsed", file.fileImage.sprite.name);
        }

        [Fact]
        public void ATalkNodeThatTheLineHasPassedPlaysItsSceneAndIsThenUsed()
        {
            // Challenges 0 to 8 are done in Intro and the line is 10 units past talk node 0, so
            // that node opens while talk node 1 stays hidden.
            MapWith(data => Reach(data, StoryManager.Chapter.Intro, 8, Galaxy.TalkPos(0).x + 10f));
            MiscControl talk = Misc(MiscControl.ControlType.TalkNode, 0);
            Assert.Equal(MiscControl.State.unlocked, talk.state);
            Assert.Equal(MiscControl.State.hidden, Misc(MiscControl.ControlType.TalkNode, 1).state);

            // Logged gathers the log lines written during the clicks; a line with the speaker
            // prefix Mother: shows the scene's dialogue was played.
            List<string> log = Logged(() =>
            {
                Click(Map + "Talk00/Button");
                FinishCutscenes();
            });

            Assert.Contains(log, line => line.Contains("Mother: "));
            Assert.True(PlayerData.instance.GetTalkUsed(0));
            Assert.Equal(MiscControl.State.used, talk.state);
        }
    }
}
