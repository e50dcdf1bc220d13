// The editor's part for racing: one level scene per SceneName of the challenge table, built in code.
// Every level is the same ring of track (walls on TrackGeometry, tagged SurfaceStandard, drawn as
// vector lines) run anticlockwise: the finish line at the bottom, checkpoints First, Second and Third
// a quarter turn apart, time-extension lines between them in TimeLimit levels. Lap formats start
// just before the finish line (a rolling start), the others just after it.
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using static Host.FrontEndUi;

namespace Host
{
    public static class LevelsRace
    {
        public const float InnerRadius = 34f, OuterRadius = 46f, MidRadius = (InnerRadius + OuterRadius) / 2f;
        const int WallSegments = 72;

        // Angles (degrees, anticlockwise from +x) of the lines on the ring.
        public const float FinishAngle = -90f;
        public static readonly float[] CheckpointAngles = { 0f, 90f, 180f };
        public static readonly float[] TimeExtensionAngles = { 45f, 225f };
        const float RollingStartAngle = -100f, StandingStartAngle = -86f;

        public static void Register()
        {
            GameObject indicator = Prefabs.Build("FXTimeExtensionIndicator", TimeExtensionIndicator);
            foreach (Google2u.ChallengesRow row in Google2u.Challenges.Instance.Rows)
            {
                var format = (ChallengeManager.RaceFormat)row._RaceFormat;
                Scenes.Register(row._SceneName, () => Build(format, indicator));
            }
        }

        static bool RollingStart(ChallengeManager.RaceFormat format) =>
            format == ChallengeManager.RaceFormat.UnlimitedLaps || format == ChallengeManager.RaceFormat.XLaps ||
            format == ChallengeManager.RaceFormat.XLapsUnderY || format == ChallengeManager.RaceFormat.Endurance;

        static void Build(ChallengeManager.RaceFormat format, GameObject indicator)
        {
            float start = RollingStart(format) ? RollingStartAngle : StandingStartAngle;
            var marker = new GameObject("RacerStartMarker");
            marker.transform.position = OnRing(start, MidRadius);
            marker.transform.rotation = Quaternion.Euler(0f, 0f, start);
            marker.AddComponent<RacerStartMarker>();

            GameObject track = new GameObject("Track");
            Wall(track, "InnerWall", InnerRadius);
            Wall(track, "OuterWall", OuterRadius);
            Line(track, "FinishLine", TrackLine.TrackLineType.FinishLine, FinishAngle, null);
            for (int i = 0; i < CheckpointAngles.Length; i++)
                Line(track, "Checkpoint" + (i + 1), TrackLine.TrackLineType.First + i, CheckpointAngles[i], null);
            if (format == ChallengeManager.RaceFormat.TimeLimit)
                for (int i = 0; i < TimeExtensionAngles.Length; i++)
                    Line(track, "TimeExtension" + (i + 1), TrackLine.TrackLineType.TimeExtension, TimeExtensionAngles[i], indicator);
            if (format == ChallengeManager.RaceFormat.Tutorial) LevelsStory.BuildTutorial(track);
            LevelsHazards.Build(track);
        }

        public static Vector3 OnRing(float degrees, float radius)
        {
            float a = degrees * Mathf.Deg2Rad;
            return new Vector3(Mathf.Cos(a) * radius, Mathf.Sin(a) * radius, 0f);
        }

        static void Wall(GameObject track, string name, float radius)
        {
            var go = new GameObject(name) { layer = LayerMask.NameToLayer("TrackGeometry"), tag = "SurfaceStandard" };
            go.transform.SetParent(track.transform, false);
            var points = new List<Vector2>();
            for (int i = 0; i <= WallSegments; i++) points.Add(OnRing(360f * i / WallSegments, radius));
            go.AddComponent<EdgeCollider2D>().points = points.ToArray();
            var line = go.AddComponent<VectLineRenderer>();
            line.points = points.ConvertAll(p => (Vector3)p);
            line.material = PrefabsRace.Mat(name);
        }

        // A line across the ring at an angle, from the inner to the outer wall.
        static void Line(GameObject track, string name, TrackLine.TrackLineType type, float degrees, GameObject indicator)
        {
            var go = new GameObject(name) { layer = LayerMask.NameToLayer("TrackLines") };
            go.transform.SetParent(track.transform, false);
            Vector3 a = OnRing(degrees, InnerRadius), b = OnRing(degrees, OuterRadius);
            var edge = go.AddComponent<EdgeCollider2D>();
            edge.isTrigger = true;
            edge.points = new Vector2[] { a, b };
            go.AddComponent<LineRenderer>().sharedMaterial = new Material(Shader.Find("Particles/Additive")) { name = "TrackLine" };
            if (type == TrackLine.TrackLineType.TimeExtension)
            {
                var main = go.AddComponent<ParticleSystem>().main;
                main.startSpeed = 2f;
            }
            var line = go.AddComponent<TrackLine>();
            line.trackLineType = type;
            line.startPos = a;
            line.endPos = b;
            line.FXTimeExtensionIndicatorRef = indicator;
            var gradient = new Gradient();
            gradient.SetKeys(new[] { new GradientColorKey(Color.green, 0f), new GradientColorKey(Color.cyan, 1f) },
                new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) });
            line.timeExtensionAnim = gradient;
        }

        // The "+time" label a time-extension line lets float up.
        static void TimeExtensionIndicator(GameObject go)
        {
            go.AddComponent<Rigidbody2D>().gravityScale = 0f;
            var fx = go.AddComponent<FXTimeExtensionIndicator>();
            fx.text = go.AddComponent<UnityEngine.UI.Text>();
            fx.text.text = "+5";
            fx.fade = Curve(0f, 1f, 0.7f, 1f, 1f, 0f);
        }
    }
}
