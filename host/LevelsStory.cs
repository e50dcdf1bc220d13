// The editor's part for the tutorial level (the challenge row of format Tutorial): open space
// instead of the ring track, the TutorialLogic that guides the player through left, right and brake
// on the RacingUI tutorial panes, its materialise effect and cutscene trigger, and the exit: a
// spinning gate whose finish line ends the challenge, sending out nav shockwaves.
using StandIn;
using UnityEngine;
using static Host.FrontEndUi;

namespace Host
{
    public static class LevelsStory
    {
        public const float GateHalfLength = 12f;

        // Called by the level builder with the ring it built; the tutorial turns it off. The level
        // reseeds UnityEngine.Random, so the exit takes the same random side and angle on every
        // play and a command script can steer to it.
        public static void BuildTutorial(GameObject track)
        {
            track.SetActive(false);
            Random.InitState(0);

            GameObject exit = Exit();

            var logicGo = new GameObject("TutorialLogic");
            logicGo.AddComponent<BoxCollider2D>().isTrigger = true;
            var trigger = logicGo.AddComponent<CutsceneTrigger>();
            trigger.suppressTrigger = true;
            var logic = logicGo.AddComponent<TutorialLogic>();
            logic.exit = exit;
            logic.ct = trigger;
            logic.ps = new GameObject("MaterialiseParticles");
            logic.ps.AddComponent<ParticleSystem>();
            logic.FXMaterialise = new GameObject("FXMaterialise");
            logic.FXMaterialise.AddComponent<MeshRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Additive")) { name = "Materialise" };
            logic.materialiseSound = "TutorialMaterialise";
            logic.materialise2Sound = "TutorialMaterialise2";
            logic.tutorialPressSound = "TutorialPress";
            logic.tutorialProgressSound = "TutorialProgress";
            logic.tutorialCompleteSound = "TutorialComplete";
        }

        static GameObject shockwave;

        // TutorialExit, its first child the spinning Gate: a finish line across the exit.
        static GameObject Exit()
        {
            if (!shockwave)
                shockwave = Prefabs.Build("NavShockwave", p =>
                {
                    p.AddComponent<LineRenderer>();
                    p.AddComponent<NavShockwave>().intensity = Curve(0f, 0f, 0.5f, 1f, 1f, 0f);
                });

            var exit = new GameObject("TutorialExit");
            exit.AddComponent<TutorialExit>().navShockwave = shockwave;

            var gate = new GameObject("Gate") { layer = LayerMask.NameToLayer("TrackLines") };
            gate.transform.SetParent(exit.transform, false);
            gate.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            var edge = gate.AddComponent<EdgeCollider2D>();
            edge.isTrigger = true;
            edge.points = new[] { new Vector2(-GateHalfLength, 0f), new Vector2(GateHalfLength, 0f) };
            gate.AddComponent<LineRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Additive")) { name = "TrackLine" };
            var line = gate.AddComponent<TrackLine>();
            line.trackLineType = TrackLine.TrackLineType.FinishLine;
            line.startPos = new Vector3(-GateHalfLength, 0f, 0f);
            line.endPos = new Vector3(GateHalfLength, 0f, 0f);
            line.timeExtensionAnim = new Gradient();
            return exit;
        }
    }
}
