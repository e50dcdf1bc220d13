using System.IO;
using System.Linq;
using Host;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Hazards, pickups and level scripting (jobs 5 and 6) in the levels host/LevelsHazards.cs
    // furnishes: one run per group through the host, then the rules one at a time.
    public class HazardTests : HostTest
    {
        public HazardTests() : base("hazard") { }

        static Racer Racer => Player.GetComponent<Racer>();
        // Inactive ones too (GameObject.Find sees only active objects).
        static GameObject Find(string name) => ScriptRunner.Find("Hazards").transform.Find(name).gameObject;
        static T Get<T>(string name) where T : Component => Find(name).GetComponent<T>();

        // The racer put on the ring at that angle, facing along the track, moving at that speed.
        static void Put(float degrees, float speed = 0f, float radius = LevelsRace.MidRadius)
        {
            Racer.TeleportRacer(LevelsRace.OnRing(degrees, radius), Quaternion.Euler(0f, 0f, degrees));
            Player.GetComponent<Rigidbody2D>().velocity = (Vector2)(Quaternion.Euler(0f, 0f, degrees) * Vector3.up) * speed;
        }

        // The evaporate overlay's target value (1 = hidden, 0 = gone).
        static float Target(UIEvaporateOverlay o) =>
            (float)typeof(UIEvaporateOverlay).GetField("target", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(o);

        static void Restart()
        {
            Racer.Restart();
            RunUntil(() => Challenge.challengeState == ChallengeManager.ChallengeState.Active && Racer.isAlive, 5f);
        }

        [Fact]
        public void KeysAreCollectedInAChainAndOpenTheLocksInOrderThenComeBackOnRestart()
        {
            Race(LevelsHazards.KeysAndZones);
            Key key1 = Get<Key>("Key1"), key2 = Get<Key>("Key2");
            Lock lock1 = Get<Lock>("Lock1");
            Assert.Equal(Key.State.Default, key1.state);
            Assert.False(Find("KeyLights/KeyLights0").activeSelf);

            Put(-72f);
            Engine.Run(0.1f);
            Put(-62f);
            Engine.Run(0.5f);
            Assert.Equal(Key.State.Collected, key1.state);
            Assert.Equal(Key.State.Collected, key2.state);
            // Key1's collect trigger flipped the lights once, not again when Key2 joined the chain.
            Assert.True(Find("KeyLights/KeyLights0").activeSelf);

            Put(-50f, 10f);
            RunUntil(() => !lock1.col.enabled, 2f);
            Assert.False(Find("Lock1/LockLine").activeSelf);
            Assert.Equal(Key.State.Used, key1.state);
            Assert.Equal(Key.State.Collected, key2.state);
            Engine.Run(1.5f);
            Assert.False(Find("Lock1/LockIcon").activeSelf);

            // Without a key the second key opens the second lock; a third lock would stop the racer.
            Put(-30f, 10f);
            RunUntil(() => !Get<Lock>("Lock2").col.enabled, 2f);
            Assert.Equal(Key.State.Used, key2.state);

            // A restart puts keys and locks back.
            Restart();
            Assert.Equal(Key.State.Default, key1.state);
            Assert.Equal(Key.State.Default, key2.state);
            Assert.Equal(LevelsRace.OnRing(-72f, LevelsRace.MidRadius), key1.transform.position);
            Assert.True(lock1.col.enabled && Find("Lock1/LockLine").activeSelf && Find("Lock1/LockIcon").activeSelf);
        }

        [Fact]
        public void ALockWithoutAKeyStopsTheRacer()
        {
            Race(LevelsHazards.KeysAndZones);
            Put(-50f, 15f);
            Engine.Run(1f);
            Assert.True(Get<Lock>("Lock1").col.enabled);
            Vector2 p = Player.GetComponent<Rigidbody2D>().position;
            Assert.True(Mathf.Atan2(p.y, p.x) * Mathf.Rad2Deg < -45f);
        }

        [Fact]
        public void ZonesBoostPushShockAndKill()
        {
            Race(LevelsHazards.KeysAndZones);
            float died = -1f;
            Racer.Event_Racer_Death += () => died = Engine.Now;

            // Boost: the racer's thrust and torque multipliers apply while inside.
            Put(30f);
            Engine.Run(0.1f);
            Assert.True(Racer.inBoostZone);
            Put(10f);
            Engine.Run(0.1f);
            Assert.False(Racer.inBoostZone);

            // Push: the zone pushes along its up axis (the track direction); the particles show.
            var fx = UnityEngine.Object.FindObjectOfType<FXPushZoneParticles>();
            Put(118f);
            Engine.Run(0.5f);
            Assert.True(Racer.inPushZone);
            Assert.True(fx.GetComponent<ParticleSystem>().emission.enabled);
            Vector2 along = Quaternion.Euler(0f, 0f, 118f) * Vector3.up;
            Assert.True(Vector2.Dot(Player.GetComponent<Rigidbody2D>().velocity, along) > 5f);
            Put(100f);
            Engine.Run(0.1f);
            Assert.False(Racer.inPushZone);
            Assert.False(fx.GetComponent<ParticleSystem>().emission.enabled);

            // Shocker: the racer is shocked (FX on it).
            Put(150f, 0f, LevelsRace.OuterRadius - 3f);
            Engine.Run(0.1f);
            Assert.Contains(Player.transform.GetChildren(), t => t.name.StartsWith("FXShocked"));

            // Kill surface: touching the pylon (in from the outer wall at 190 degrees) kills.
            Put(185f, 12f, LevelsRace.OuterRadius - 1.5f);
            RunUntil(() => died > 0f, 2f);
        }

        [Fact]
        public void ANoThrustZoneKillsAfterThreeSecondsUnlessLeftAndItsCountdownStartsAgain()
        {
            Race(LevelsHazards.KeysAndZones);
            float died = -1f;
            Racer.Event_Racer_Death += () => died = Engine.Now;
            var overlay = UnityEngine.Object.FindObjectOfType<UIEvaporateOverlay>();

            // 2 s inside, out, and 2 s inside again: alive, the countdown refilled on leaving.
            Put(60f);
            Engine.Run(2f);
            Assert.True(died < 0f && Racer.isAlive);
            Assert.True(Target(overlay) < 0.5f);
            Put(50f);
            Engine.Run(0.5f);
            Assert.True(Target(overlay) > 0.9f);
            Put(60f);
            float entered = Engine.Now;
            Engine.Run(2f);
            Assert.True(died < 0f);
            RunUntil(() => died > 0f, 2f);
            Assert.InRange(died - entered, 2.9f, 3.2f);
        }
    
        [Fact]
        public void ObstaclesMoveRotateCollapseWearDownAndTimeTheRacer()
        {
            Race(LevelsHazards.Scripted);
            Vector3 moving = Find("MovingObstacle").transform.position;
            float angle = Find("RotatingObstacle").transform.eulerAngles.z;
            Engine.Run(0.5f);
            Assert.NotEqual(moving, Find("MovingObstacle").transform.position);
            Assert.True(Vector3.Distance(moving, Find("MovingObstacle").transform.position) < 7f);
            Assert.NotEqual(angle, Find("RotatingObstacle").transform.eulerAngles.z);
            // The light on the turning bar circles its spot 3 out from the bar's centre.
            Vector3 light = Find("RotatingObstacle/ArmLight").transform.position;
            Engine.Run(0.5f);
            Assert.NotEqual(light, Find("RotatingObstacle/ArmLight").transform.position);
            Assert.InRange(Vector3.Distance(Find("RotatingObstacle").transform.position, Find("RotatingObstacle/ArmLight").transform.position), 2.4f, 3.6f);

            // The collapsing wall spins, and breaks up when hit.
            Assert.NotEqual(190f, Find("CollapseWall").transform.eulerAngles.z);
            Put(186f, 15f);
            RunUntil(() => ScriptRunner.Find("Hazards").transform.Find("CollapseWall") == null, 2f);

            // The scourge is pushed back to its spot each frame and wears down.
            Transform visual = Find("Scourge/Visual").transform;
            Put(211f, 15f);
            Engine.Run(0.5f);
            Assert.True(ScriptRunner.Find("Hazards").transform.Find("Scourge") == null || visual.localScale.x < 1f);

            // The speed trap: entered from below, its marker climbs; left before the top: green.
            GameObject trap = Find("SpeedTrap");
            Put(228f, 25f);
            RunUntil(() => trap.transform.Find("Delta").GetComponent<LineRenderer>().enabled, 1f);
            RunUntil(() => !trap.transform.Find("Delta").GetComponent<LineRenderer>().enabled, 2f);
            Assert.Equal(new Color(0f, 1f, 0f, 0.1f), trap.transform.Find("Backing").GetComponent<MeshRenderer>().material.color);
        }

        [Fact]
        public void ATriggerGateOpensTheWallAndRelaysToGroupGravityThemeAndPlaylist()
        {
            Race(LevelsHazards.Scripted);
            GameObject gate = Find("GateWall");
            Assert.Equal("SurfaceStandard", gate.tag);
            Assert.False(Find("Pylons/Pylons0").activeSelf);

            Put(15f, 15f);
            RunUntil(() => !gate.GetComponent<EdgeCollider2D>().enabled, 1f);
            Assert.Equal("SurfaceNoThrust", gate.tag);
            Engine.Run(0.1f);
            Assert.True(Find("Pylons/Pylons0").activeSelf);
            Assert.Equal("Hazards", DarkTonic.MasterAudio.MasterAudio.OnlyPlaylistController.PlaylistName);
            Assert.Equal(0f, Challenge.gravity);
            Engine.Run(2f);
            Assert.Equal(0.5f, Challenge.gravity, 3);
            Assert.Equal(-5f, Physics2D.gravity.y, 3);
            Engine.Run(1f);
            Assert.Equal("magenta", ThemeManager.instance.GetCurrentTheme().name);

            // Gravity back on while its display fades out for a zero: the display comes back in full.
            Challenge.SetGravity(0f);
            Engine.Run(0.6f);
            Challenge.SetGravity(1f);
            Engine.Run(2f);
            Assert.Equal(1f, ScriptRunner.Find(Hud + "Gravity").GetComponent<Gravity>().cg.alpha);

            // Sent once per attempt: a second pass changes nothing.
            Find("GateWall").SendMessage("TriggerBool", true);
            Put(15f, 15f);
            Engine.Run(1f);
            Assert.True(gate.GetComponent<EdgeCollider2D>().enabled);
            Assert.True(Find("Pylons/Pylons0").activeSelf);
        }

        [Fact]
        public void ARelayCountsItsTriggersAndDelaysEachTarget()
        {
            Race(LevelsHazards.Scripted);
            GameObject relay = Find("CountRelay"), beacon = Find("Beacons/Beacons0");
            relay.SendMessage("Trigger");
            Engine.Run(1f);
            Assert.False(beacon.activeSelf);
            relay.SendMessage("Trigger");
            Engine.Run(0.2f);
            Assert.False(beacon.activeSelf);
            Engine.Run(0.1f);
            Assert.True(beacon.activeSelf);
            relay.SendMessage("Trigger");
            Engine.Run(1f);
            Assert.True(beacon.activeSelf);

            // A restart clears the count: two more make it fire again.
            Restart();
            relay.SendMessage("Trigger");
            relay.SendMessage("Trigger");
            Engine.Run(0.5f);
            Assert.False(beacon.activeSelf);
        }

        [Fact]
        public void AToggleWallSwitchesTagAndColliderAndComesBackOnRestart()
        {
            Race(LevelsHazards.Scripted);
            GameObject wall = Find("GateWall");
            var edge = wall.GetComponent<EdgeCollider2D>();
            wall.SendMessage("Trigger");
            Assert.Equal("SurfaceNoThrust", wall.tag);
            Assert.False(edge.enabled);
            wall.SendMessage("TriggerBool", true);
            Assert.Equal("SurfaceStandard", wall.tag);
            Assert.True(edge.enabled);
            wall.SendMessage("TriggerBool", false);
            Restart();
            Assert.Equal("SurfaceStandard", wall.tag);
            Assert.True(edge.enabled);
        }

        [Fact]
        public void AFileIsCollectedAndSavedAndAWormholeTeleports()
        {
            Race(LevelsHazards.SetPieces);
            Put(28f, 5f);
            Engine.Run(0.2f);
            Assert.True(PlayerData.instance.GetFileCollected(3));
            FinishCutscenes(waitToStart: 3f, maxTaps: 60, settle: 0f); // the first file ever collected has its cutscene

            // Unmanaged space themes the level while the racer is inside; its material steps on.
            Material space = Get<UnmanagedSpaceMaterialAnimator>("UnmanagedSpace").mat;
            Vector2 offset = space.GetTextureOffset("_MainTex");
            Put(52f);
            Engine.Run(1.5f);
            Assert.Equal("unmanagedSpace", ThemeManager.instance.GetCurrentTheme().name);
            Assert.NotEqual(offset, space.GetTextureOffset("_MainTex"));

            // The hack gate: thrust multiplied, dummies streaming past.
            float force = Racer.force;
            Put(118f, 10f);
            Engine.Run(2f);
            Assert.Equal(force * 1.5f, Racer.force, 3);
            Assert.Equal(3, UnityEngine.Object.FindObjectsOfType<DummyInput>().Count(d =>
                d.GetComponent<Racer>().controls.Accelerate && !d.GetComponent<Rigidbody2D>().isKinematic));
            // Each dummy's engine, its sound updated one frame in four, fades in.
            var engineVol = typeof(RacerSFX).GetField("engineVol", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            Assert.All(UnityEngine.Object.FindObjectsOfType<DummyInput>(), d => Assert.True((float)engineVol.GetValue(d.GetComponentInChildren<RacerSFX>()) > 0f));

            // The wormhole slows time and teleports the racer.
            Put(156f, 10f);
            Engine.Run(1f);
            Assert.True(Time.timeScale < 0.5f);
            Engine.Run(3f);
            Vector2 target = LevelsRace.OnRing(225f, LevelsRace.MidRadius);
            Assert.True(Vector2.Distance(target, Player.GetComponent<Rigidbody2D>().position) < 5f);

            // Saved: a new start reads the file as collected and shows it so.
            Engine.Run(6f);
            BootAndRunOneSecond();
            Assert.True(PlayerData.instance.GetFileCollected(3));
            Assert.Contains("PlayerData", File.ReadAllText(prefs));
        }
    }
}
