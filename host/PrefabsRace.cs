// The editor's part for racing: the prefabs GameManager holds (racer, ghost racer, ChallengeManager,
// background manager, effects), built in code with their inspector fields and children.
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using static Host.FrontEndUi;

namespace Host
{
    /// <summary>
    /// Builds every racing prefab GameManager refers to. Build has to run before any code reads the
    /// fields it fills, including Dummy.
    /// </summary>
    public static class PrefabsRace
    {
        /// <summary>
        /// This field is set only by Build, so it stays null until Build has run.
        /// </summary>
        internal static GameObject Dummy; // the racer DummySpawner sends past the player (Level_26)

        public static void Build(GameManager gm)
        {
            // One Effects set is built and passed to all three racers, so the racer, the ghost and
            // the dummy share the same wall-hit, evaporate, push-zone and trail prefabs.
            var fx = new Effects
            {
                wallHit = Burst("FXWallHit"),
                evaporate = Prefabs.Build("UIEvaporateOverlay", EvaporateOverlay),
                pushZone = Prefabs.Build("FXPushZoneParticles", go => { go.AddComponent<ParticleSystem>(); go.AddComponent<FXPushZoneParticles>(); }),
                trail = Trail("RacerTrail", 0.4f),
                trailLong = Trail("RacerTrailLong", 1.6f),
            };
            gm.racerPrefabRef = Prefabs.Build("Racer", go => Racer(go, fx, false));
            gm.racerGhostPrefabRef = Prefabs.Build("RacerGhost", go => Racer(go, fx, true));
            Dummy = Prefabs.Build("RacerDummy", go => Racer(go, fx, false, true));
            // The ChallengeManager prefab gets a timeExtension of 5; the background manager is
            // built with no settings.
            gm.challengeManagerRef = Prefabs.Build("ChallengeManager", go => go.AddComponent<ChallengeManager>().timeExtension = 5f);
            gm.backgroundManagerRef = Prefabs.Build("BackgroundManager", go => go.AddComponent<BackgroundManager>());
            gm.FXShockedPrefabRef = Burst("FXShocked");
            gm.FXPThrustPop = Burst("FXPThrustPop");
            gm.FXPSpawnBurst = Burst("FXPSpawnBurst");
            gm.FXPSpawnBurstSmall = Burst("FXPSpawnBurstSmall");
            gm.FXPFinishBurst = Burst("FXPFinishBurst");
            gm.FXDeath = Burst("FXDeath");
        }

        class Effects { public GameObject wallHit, evaporate, pushZone, trail, trailLong; }

        // The craft: a dynamic circle body steered by torque; the player's (tagged Player, as pickups
        // expect) has its InputHandler and sound, the ghost's its Ghost. Layer Default, so no racer
        // is hit by the track's raycasts.
        static void Racer(GameObject go, Effects fx, bool ghost, bool dummy = false)
        {
            var body = go.AddComponent<Rigidbody2D>();
            body.mass = 1f;
            body.angularDrag = 13f; // a held turn (torque 0.8) settles near 28 deg/s, the ring's bend at speed
            body.interpolation = RigidbodyInterpolation2D.Interpolate;
            go.AddComponent<CircleCollider2D>().radius = 0.5f;

            var racer = go.AddComponent<Racer>();
            racer.wallThrustPowerCurve = Curve(0f, 0f, 1f, 1f);
            racer.wallRepelPowerCurve = Curve(0f, 0f, 1f, 1f);
            racer.wallRepelFacingFalloff = Curve(-1f, 1f, 0f, 0.5f, 1f, 0f);
            // The drag curve holds 1.2 up to 30, then rises to 2 at 60.
            racer.dragCurve = Curve(0f, 1.2f, 30f, 1.2f, 60f, 2f);
            racer.FXWallHitPrefabRef = fx.wallHit;
            racer.UIEvaporateOverlayRef = fx.evaporate;
            racer.FXPushZoneParticlesRef = fx.pushZone;
            // Ghost is checked first, so a call with both flags set builds a ghost only. The dummy
            // gets DummyInput and no tag; only the player's racer gets InputHandler and the Player
            // tag.
            if (ghost) go.AddComponent<Ghost>();
            else if (dummy) go.AddComponent<DummyInput>();
            else { go.AddComponent<InputHandler>(); go.tag = "Player"; }

            Boot.Child(go, "RacerBody").AddComponent<MeshRenderer>().sharedMaterial = Mat("RacerBody");

            GameObject thruster = Boot.Child(go, "Thruster");
            var sparks = thruster.AddComponent<ParticleSystem>();
            // As with the map bursts, this MainModule copy writes through to the thruster's
            // particle system.
            var main = sparks.main;
            main.startSize = 0.3f;
            main.startLifetime = 0.5f;
            var rt = thruster.AddComponent<RacerThruster>();
            thruster.AddComponent<RacerThrusterAnimParticles>();
            Boot.Child(thruster, "ParticlesWide").AddComponent<ParticleSystem>();
            rt.racerTrailPrefab = fx.trail;
            rt.racerTrailLongPrefab = fx.trailLong;
            rt.thrustStart = Curve(0f, 0f, 0.6f, 1.2f, 1f, 1f);
            // The flame and the cone each have a Visual child with its own MeshRenderer and
            // additive material, and RacerThruster holds both the parent object and its visual.
            rt.thrustFlame = Boot.Child(thruster, "ThrustFlame");
            rt.thrustFlameVisual = Boot.Child(rt.thrustFlame, "Visual");
            rt.thrustFlameVisual.AddComponent<MeshRenderer>().sharedMaterial = Mat("ThrustFlame");
            rt.thrustCone = Boot.Child(thruster, "ThrustCone");
            rt.thrustConeVisual = Boot.Child(rt.thrustCone, "Visual");
            rt.thrustConeVisual.AddComponent<MeshRenderer>().sharedMaterial = Mat("ThrustCone");

            // Ghosts stop here, so they get no RacerSFX; dummy racers still do.
            if (ghost) return;
            var sfx = Boot.Child(go, "SFX").AddComponent<RacerSFX>();
            sfx.racer = racer;
            sfx.engineSound = "RacerEngine";
            sfx.thrustSound = "RacerThrust";
            sfx.death = "RacerDeath";
            sfx.collision = "RacerCollision";
            sfx.reset = "RacerReset";
            sfx.intoNoThrustZone = "RacerNoThrust";
            sfx.pushZone = "RacerPushZone";
            sfx.intoBoostZone = "RacerBoost";
            sfx.tracklineFinish = "TracklineFinish";
            sfx.tracklineFail = "TracklineFail";
            sfx.tracklineExtension = "TracklineExtension";
            sfx.tracklineLap = "TracklineLap";
            // Engine pitch runs from 0.8 at 0 up to 1.4 at 40.
            sfx.enginePitchVsSpeed = Curve(0f, 0.8f, 40f, 1.4f);
            sfx.engineThrustVisualScalar = 0.2f;
            sfx.engineFadeUpTime = 0.2f;
            sfx.engineFadeDownTime = 0.6f;
            sfx.thrustVolVsThrustVisual = Curve(0f, 0f, 1f, 1f);
            sfx.thrustPitchVsThrustVisual = Curve(0f, 0.9f, 1f, 1.2f);
        }

        // Two mirrored radial fills on a world-space canvas, shown while a no-thrust countdown runs, and a
        // glow taking the second fill's colour at half alpha.
        static void EvaporateOverlay(GameObject go)
        {
            go.AddComponent<RectTransform>();
            var overlay = go.AddComponent<UIEvaporateOverlay>();
            // The overlay's root carries its own Canvas, which holds both fills and the glow.
            overlay.canvas = go.AddComponent<Canvas>();
            overlay.image1 = Node("Image1", go.transform, typeof(Image)).GetComponent<Image>();
            overlay.image2 = Node("Image2", go.transform, typeof(Image)).GetComponent<Image>();
            overlay.transparency = Curve(0f, 1f, 1f, 0f);
            var glow = Node("Glow", go.transform, typeof(Image)).AddComponent<CopyColour>();
            glow.target = overlay.image2;
            glow.multiplier = new Color(1f, 1f, 1f, 0.5f);
        }

        /// <summary>
        /// Both trails share a start width of 0.4 and differ only in time, 0.4 against 1.6 seconds,
        /// and in a material named after the prefab.
        /// </summary>
        static GameObject Trail(string name, float time) => Prefabs.Build(name, go =>
        {
            var tr = go.AddComponent<TrailRenderer>();
            tr.time = time;
            tr.startWidth = 0.4f;
            tr.sharedMaterial = Mat(name);
            var trail = go.AddComponent<RacerTrail>();
            trail.accentLerp = 1f;
            trail.accentWidthBoost = 1f;
            trail.accentTimeModifier = 1f;
        });

        /// <summary>
        /// The prefab has only a ParticleSystem, left at its default settings.
        /// </summary>
        internal static GameObject Burst(string name) => Prefabs.Build(name, go => go.AddComponent<ParticleSystem>());

        /// <summary>
        /// Each call makes a new material, so two calls with the same name give two separate
        /// materials.
        /// </summary>
        internal static Material Mat(string name) => new Material(Shader.Find("Particles/Additive")) { name = name };
    }
}
