// The editor's part for hazards, pickups and level scripting: what three levels of the Expansion
// chapter hold on top of the ring track (host/LevelsRace.cs), placed along the ring in the order
// the racer meets them (anticlockwise from the start at the bottom).
//   Level_24 (reach the finish): two keys, two locks, boost / no-thrust / push zones, a shocker,
//     a kill pylon.
//   Level_32 (reach the finish): a trigger gate (SendTrigger -> RelayTrigger -> toggled group,
//     gravity, theme, playlist, sound, camera shake) that also opens a toggle wall; a counting
//     relay; moving and rotating obstacles, a collapsing wall, a scourge, a speed trap.
//   Level_26 (time trial): a file pickup, unmanaged space, a message signal, a wormhole, a dummy
//     spawner and racer hack on a trigger, a fixed background seed.
//   Level_34 (time trial, the finale pieces): a cutscene entered by the racer that chains to the
//     rogue's hack quiz; a gate that resets the background; a gate that freezes the player and
//     runs the prism sequence (which ends the challenge).
// Zones, keys and triggers stay on the Default layer (the racer's wall raycasts see only
// TrackGeometry and LevelObject); solid pieces are on LevelObject.
using System.Collections.Generic;
using StandIn;
using UnityEngine;
using static Host.FrontEndUi;

namespace Host
{
    public static class LevelsHazards
    {
        public const string KeysAndZones = "Level_24", Scripted = "Level_32", SetPieces = "Level_26", Finale = "Level_34";
        const float Mid = LevelsRace.MidRadius, Width = LevelsRace.OuterRadius - LevelsRace.InnerRadius;

        // Called by the level builder after the ring is built; furnishes the levels above.
        public static void Build(GameObject track)
        {
            string scene = LevelManager.instance ? LevelManager.instance.sceneName : null;
            if (scene != KeysAndZones && scene != Scripted && scene != SetPieces && scene != Finale) return;
            var root = new GameObject("Hazards");
            if (scene == KeysAndZones) BuildKeysAndZones(root);
            else if (scene == Scripted) BuildScripted(root);
            else if (scene == SetPieces) BuildSetPieces(root);
            else BuildFinale(root);
        }

        // ---- Level_24 ----

        static void BuildKeysAndZones(GameObject root)
        {
            GameObject lights = Group(root, "KeyLights", false, 2);
            Key(root, "Key1", -72f, lights);
            Key(root, "Key2", -62f, null);
            Lock(root, "Lock1", -45f);
            Lock(root, "Lock2", -25f);

            Zone(root, "BoostZone", 30f, 8f, "ZoneBoost").AddComponent<BoostZone>();

            GameObject noThrust = Zone(root, "NoThrustZone", 61f, 8f, "ZoneNoThrust");
            noThrust.AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("NoThrustZone");
            noThrust.AddComponent<NoThrustZone>();

            GameObject push = Zone(root, "PushZone", 120f, 10f, "ZonePush");
            push.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            push.AddComponent<PushZone>();

            GameObject shocker = At(root, "Shocker", 150f, LevelsRace.OuterRadius - 3f);
            shocker.tag = "ZoneShocker";
            var shock = shocker.AddComponent<CircleCollider2D>();
            shock.isTrigger = true;
            shock.radius = 1.5f;
            shocker.AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("Shocker");
            shocker.AddComponent<Shocker>();

            // A kill pylon in from the outer wall, met by a racer drifting out on the curve; a tight
            // line passes inside it.
            GameObject kill = At(root, "KillPylon", 190f, LevelsRace.OuterRadius);
            kill.tag = "SurfaceKill";
            kill.layer = LayerMask.NameToLayer("LevelObject");
            kill.AddComponent<EdgeCollider2D>().points = new[] { Vector2.zero, new Vector2(-2f, 0f) };
            kill.AddComponent<LineRenderer>().sharedMaterial = PrefabsRace.Mat("KillPylon");
        }

        static void Key(GameObject root, string name, float degrees, GameObject onCollect)
        {
            GameObject go = At(root, name, degrees, Mid);
            go.tag = "Key";
            var c = go.AddComponent<CircleCollider2D>();
            c.isTrigger = true;
            c.radius = 2.5f; // wide enough for a racer drifting out on the curve to pick it up
            go.AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("Key");
            go.AddComponent<ParticleSystem>();
            var key = go.AddComponent<global::Key>();
            key.collectFX = PrefabsRace.Burst("FXKeyCollect");
            key.collectSound = "KeyCollect";
            key.onCollectTrigger = onCollect;
        }

        // A Lock across the track: LockLine (x scale = its length, the solid edge) holding the
        // flickering lines and the "Lock" trigger, which reaches 3 units either side of the line
        // so a racer carrying a key opens it before touching it; the icon beside it.
        static void Lock(GameObject root, string name, float degrees)
        {
            GameObject go = At(root, name, degrees, Mid);
            var main = go.AddComponent<ParticleSystem>().main;
            main.startSpeed = 3f;

            GameObject line = Boot.Child(go, "LockLine");
            line.transform.localScale = new Vector3(Width, 1f, 1f);
            line.tag = "SurfaceStandard";
            line.layer = LayerMask.NameToLayer("LevelObject");
            var edge = line.AddComponent<EdgeCollider2D>();
            edge.points = new[] { new Vector2(-0.5f, 0f), new Vector2(0.5f, 0f) };
            for (int i = 0; i < 2; i++)
            {
                GameObject lr = Boot.Child(line, "Line" + i);
                lr.AddComponent<LineRenderer>().sharedMaterial = PrefabsRace.Mat("LockLine");
                lr.AddComponent<LockLineFlicker>();
            }
            GameObject trigger = Boot.Child(line, "Trigger");
            trigger.tag = "Lock";
            var box = trigger.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(1f, 6f);

            GameObject icon = Boot.Child(go, "LockIcon");
            icon.transform.localPosition = new Vector3(0f, -1.5f, 0f);
            icon.AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("LockIcon");

            var l = go.AddComponent<global::Lock>();
            l.col = edge;
            l.lockLine = line;
            l.lockIcon = icon;
            l.unlock = "LockOpen";
            l.lockLineFragment = Prefabs.Build("LockLineFragment", p =>
            {
                p.AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("LockLineFragment");
                var f = p.AddComponent<LockLineFragment>();
                f.pushVel = new Vector3(2f, 4f, 0f);
                f.drag = 2f;
                f.rotSpeed = 180f;
                f.fade = Curve(0f, 1f, 1f, 0f);
            });
        }

        // A zone across the track: the component's object, its trigger child tagged for the racer.
        static GameObject Zone(GameObject root, string name, float degrees, float length, string tag)
        {
            GameObject go = At(root, name, degrees, Mid);
            GameObject trigger = Boot.Child(go, "Trigger");
            trigger.tag = tag;
            var box = trigger.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(Width, length);
            return go;
        }

        // ---- Level_32 ----

        static void BuildScripted(GameObject root)
        {
            GameObject pylons = Group(root, "Pylons", false, 2);
            for (int i = 0; i < 2; i++)
            {
                GameObject p = pylons.transform.GetChild(i).gameObject;
                p.transform.position = LevelsRace.OnRing(70f, i == 0 ? LevelsRace.InnerRadius + 1.5f : LevelsRace.OuterRadius - 1.5f);
                p.tag = "SurfaceStandard";
                p.layer = LayerMask.NameToLayer("LevelObject");
                p.AddComponent<CircleCollider2D>().radius = 1f;
            }
            GameObject gravity = new GameObject("Gravity");
            gravity.transform.SetParent(root.transform, false);
            gravity.AddComponent<ChangeGravityTrigger>().targetGrvity = 0.5f;
            GameObject theme = new GameObject("Theme");
            theme.transform.SetParent(root.transform, false);
            var t = theme.AddComponent<ChangeThemeTrigger>();
            t.theme = ThemeDefinition.Find("magenta");
            t.transTime = 0.5f;
            GameObject audio = new GameObject("Audio");
            audio.transform.SetParent(root.transform, false);
            audio.AddComponent<ChangeAudioTrigger>().playlist = "Hazards";
            GameObject sound = new GameObject("Alarm");
            sound.transform.SetParent(root.transform, false);
            sound.AddComponent<PlaySoundTrigger>().sound = "Alarm";
            GameObject shake = new GameObject("Shake");
            shake.transform.SetParent(root.transform, false);
            shake.AddComponent<CameraShakeTrigger>();

            var relayGo = new GameObject("Relay");
            relayGo.transform.SetParent(root.transform, false);
            var relay = relayGo.AddComponent<RelayTrigger>();
            relay.mTriggers = new List<RelayTrigger.DelayTriggerInfo>
            {
                Delay(pylons, 0f), Delay(gravity, 0.5f), Delay(theme, 1f), Delay(audio, 0f), Delay(sound, 0f), Delay(shake, 0f),
            };

            GameObject gate = ToggleWall(root, "GateWall", 45f);
            var st = Gate(root, "StartTrigger", 20f);
            st.mTrigger.Add(relayGo);
            st.mTriggerFalse.Add(gate);

            // Opens only on the second trigger received (until a restart).
            // The beacons' playlist and hum start as the group is switched on (playOnEnable).
            GameObject beacons = Group(root, "Beacons", false, 1);
            GameObject hum = beacons.transform.GetChild(0).gameObject;
            var ca = hum.AddComponent<ChangeAudioTrigger>();
            ca.playlist = "Beacons";
            ca.playOnEnable = true;
            var ps = hum.AddComponent<PlaySoundTrigger>();
            ps.sound = "BeaconHum";
            ps.playOnEnable = ps.stopOnDisable = true;
            var countGo = new GameObject("CountRelay");
            countGo.transform.SetParent(root.transform, false);
            var count = countGo.AddComponent<RelayTrigger>();
            count.targetCount = 2;
            count.mTriggers = new List<RelayTrigger.DelayTriggerInfo> { Delay(beacons, 0.25f) };

            GameObject moving = At(root, "MovingObstacle", 135f, Mid);
            Solid(moving);
            moving.AddComponent<CircleCollider2D>().radius = 1.5f;
            moving.AddComponent<LineRenderer>().sharedMaterial = PrefabsRace.Mat("ObstaclePath");
            moving.AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("ObstacleCentre");
            var mover = moving.AddComponent<MovingObstacleController>();
            mover.movementDirection = MovingObstacleController.MovementDirection.CircularAntiClockwise;
            mover.movementRadius = 3f;
            mover.pathSettings = new MovingObstacleController.PathSettings();

            GameObject rotating = At(root, "RotatingObstacle", 165f, Mid);
            Solid(rotating);
            rotating.AddComponent<BoxCollider2D>().size = new Vector2(8f, 0.5f);
            rotating.AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("ObstacleCentre");
            rotating.AddComponent<RotatingObstacleController>();
            // A light circling near the bar's end as the bar turns: a moving obstacle under a
            // moving body, with no drawn path and no centre mesh.
            GameObject light = Boot.Child(rotating, "ArmLight");
            light.transform.localPosition = new Vector3(3f, 0f, 0f);
            light.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            light.AddComponent<LineRenderer>();
            var circling = light.AddComponent<MovingObstacleController>();
            circling.movementDirection = MovingObstacleController.MovementDirection.CircularClockwise;
            circling.movementRadius = 0.5f;
            circling.pathSettings = new MovingObstacleController.PathSettings { showPath = false };

            GameObject collapse = At(root, "CollapseWall", 190f, Mid);
            Solid(collapse);
            collapse.AddComponent<BoxCollider2D>().size = new Vector2(6f, 0.5f);
            for (int i = 0; i < 2; i++)
            {
                GameObject piece = Boot.Child(collapse, "Piece" + i);
                piece.AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("CollapseWall");
                piece.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(i * 3f - 3f, 0f), new Vector2(i * 3f, 0f) };
            }
            collapse.AddComponent<CollapseWall>().initialVelocity = 30f;

            GameObject scourge = At(root, "Scourge", 215f, Mid);
            scourge.tag = "SurfaceStandard";
            scourge.layer = LayerMask.NameToLayer("LevelObject");
            var sb = scourge.AddComponent<Rigidbody2D>();
            sb.gravityScale = 0f;
            sb.mass = 5f;
            scourge.AddComponent<CircleCollider2D>();
            Boot.Child(scourge, "Visual").AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("Scourge");
            scourge.AddComponent<Scourge>().startHealth = 2f;

            SpeedTrap(root, 240f);

            // Past the speed trap: the second count for the beacons, and the challenge quits.
            var quit = new GameObject("Quit");
            quit.transform.SetParent(root.transform, false);
            quit.AddComponent<QuitChallenge>();
            var end = Gate(root, "EndTrigger", 262f);
            end.mTrigger.Add(countGo);
            end.mTrigger.Add(quit);
            st.mTrigger.Add(countGo);
        }

        // A SendTrigger on a thin trigger across the track, sent once per attempt.
        static SendTrigger Gate(GameObject root, string name, float degrees)
        {
            GameObject go = At(root, name, degrees, Mid);
            var box = go.AddComponent<BoxCollider2D>();
            box.isTrigger = true;
            box.size = new Vector2(Width, 2f);
            var st = go.AddComponent<SendTrigger>();
            st.triggerOnce = true;
            st.mTrigger = new List<GameObject>();
            st.mTriggerTrue = new List<GameObject>();
            st.mTriggerFalse = new List<GameObject>();
            return st;
        }

        static RelayTrigger.DelayTriggerInfo Delay(GameObject target, float delay) =>
            new RelayTrigger.DelayTriggerInfo { target = target, delay = delay };

        // A wall across the track: LineRenderer and solid edge, solid (SurfaceStandard) at start.
        static GameObject ToggleWall(GameObject root, string name, float degrees)
        {
            GameObject go = At(root, name, degrees, Mid);
            go.layer = LayerMask.NameToLayer("TrackGeometry");
            go.AddComponent<LineRenderer>().sharedMaterial = PrefabsRace.Mat("ToggleWall");
            go.AddComponent<EdgeCollider2D>().points = new[] { new Vector2(-Width / 2f, 0f), new Vector2(Width / 2f, 0f) };
            go.AddComponent<ToggleWall>();
            return go;
        }

        // A moving part: kinematic body, a solid surface on LevelObject.
        static void Solid(GameObject go)
        {
            go.tag = "SurfaceStandard";
            go.layer = LayerMask.NameToLayer("LevelObject");
            go.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
        }

        // A gate Width across and 20 long (its up = the racing direction): entered from its lower
        // half, its Delta marker climbs at targetSpeed; leaving first colours Backing green.
        static void SpeedTrap(GameObject root, float degrees)
        {
            GameObject go = At(root, "SpeedTrap", degrees, Mid);
            go.transform.localScale = new Vector3(Width, 20f, 1f);
            go.AddComponent<BoxCollider2D>().isTrigger = true;
            foreach (string part in new[] { "Start", "End", "Delta" })
            {
                GameObject p = Boot.Child(go, part);
                p.transform.localPosition = new Vector3(0f, part == "End" ? 0.5f : -0.5f, 0f);
                p.AddComponent<LineRenderer>().sharedMaterial = PrefabsRace.Mat("SpeedTrap");
            }
            go.transform.Find("Delta").gameObject.AddComponent<Rigidbody2D>().bodyType = RigidbodyType2D.Kinematic;
            Boot.Child(go, "Backing").AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("SpeedTrapBacking");
            go.AddComponent<SpeedTrap>().targetSpeed = 10f;
        }

        // ---- Level_26 ----

        static void BuildSetPieces(GameObject root)
        {
            GameObject shockwave = Prefabs.Build("NavShockwave", p =>
            {
                p.AddComponent<LineRenderer>();
                p.AddComponent<NavShockwave>().intensity = Curve(0f, 0f, 0.5f, 1f, 1f, 0f);
            });

            // Out from the middle, on the line a racer drifting out on the curve takes.
            GameObject file = At(root, "FilePickup", 30f, Mid + 2.5f);
            var fc = file.AddComponent<CircleCollider2D>();
            fc.isTrigger = true;
            fc.radius = 3.5f;
            file.AddComponent<BoxCollider2D>().isTrigger = true;
            file.AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("FilePickup");
            var ct = file.AddComponent<CutsceneTrigger>();
            ct.cutscene = "FirstFileCollected";
            ct.suppressTrigger = true;
            var pickup = file.AddComponent<FilePickup>();
            pickup.index = 3;
            pickup.collectFX = PrefabsRace.Burst("FXFileCollect");
            pickup.hideFX = PrefabsRace.Burst("FXFileHide");
            pickup.collectSound = "FileCollect";
            pickup.recollectSound = "FileRecollect";

            GameObject space = At(root, "UnmanagedSpace", 60f, Mid);
            var sc = space.AddComponent<BoxCollider2D>();
            sc.isTrigger = true;
            sc.size = new Vector2(Width, 30f);
            var us = space.AddComponent<UnmanagedSpace>();
            us.target = ThemeDefinition.Find("unmanagedSpace");
            us.targetFlash = ThemeDefinition.Find("unmanagedSpaceFlash");
            us.targetDark = ThemeDefinition.Find("unmanagedSpaceDark");
            us.intoSound = "UnmanagedIn";
            us.exitSound = "UnmanagedOut";
            var sm = space.AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("UnmanagedSpace");
            space.AddComponent<UnmanagedSpaceMaterialAnimator>().mat = sm;

            GameObject signal = At(root, "MessageSignal", 100f, LevelsRace.OuterRadius + 30f);
            var ms = signal.AddComponent<MessageSignal>();
            ms.navShockwave = shockwave;
            ms.delta = 0.25f;

            // A trigger gate: dummies stream past and the racer's thrust is hacked up.
            var spawner = new GameObject("DummySpawner");
            spawner.transform.SetParent(root.transform, false);
            var ds = spawner.AddComponent<DummySpawner>();
            ds.prefab = PrefabsRace.Dummy;
            ds.count = 3;
            ds.spawnDelay = 0.5f;
            var hack = spawner.AddComponent<HackRacerValues>();
            hack.forceMulti = 1.5f;
            var hs = Gate(root, "HackTrigger", 120f);
            hs.mTrigger.Add(spawner);

            GameObject target = At(root, "WormHoleTarget", 225f, Mid);
            target.transform.rotation = Quaternion.Euler(0f, 0f, 225f);
            GameObject hole = At(root, "WormHole", 160f, Mid + 2.5f);
            var hc = hole.AddComponent<CircleCollider2D>();
            hc.isTrigger = true;
            hc.radius = 4f;
            var wh = hole.AddComponent<WormHole>();
            wh.teleportTarget = target;
            wh.navShockwave = shockwave;
            wh.PS = Boot.Child(hole, "PS");
            wh.PS.AddComponent<ParticleSystem>();
            wh.PS.AddComponent<FollowRacer>();

            var seed = new GameObject("BackgroundSeed");
            seed.transform.SetParent(root.transform, false);
            seed.AddComponent<OverrideBackgroundRandomSeed>().seed = 1234;
        }

        // ---- Level_34 ----

        static void BuildFinale(GameObject root)
        {
            // Entered by the racer: a cutscene, then the rogue's hack (its quiz) by SendMessage.
            var hack = new GameObject("RogueHack");
            hack.transform.SetParent(root.transform, false);
            hack.AddComponent<RunRogueHack>();
            GameObject cut = At(root, "CutsceneTrigger", -60f, Mid);
            cut.AddComponent<BoxCollider2D>().size = new Vector2(Width, 2f);
            cut.GetComponent<BoxCollider2D>().isTrigger = true;
            var ct = cut.AddComponent<CutsceneTrigger>();
            ct.cutscene = "Escape_Lock";
            ct.triggerAfter = hack;

            // The background's transition: its hidden back and front planes shown and tinted.
            var bg = new GameObject("ResetBackground");
            bg.transform.SetParent(root.transform, false);
            foreach (string part in new[] { "Back", "Front" })
            {
                GameObject plane = Boot.Child(bg, part);
                plane.AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("ResetBackground" + part);
                plane.SetActive(false);
            }
            var rb = bg.AddComponent<ResetBackground>();
            rb.back = bg.transform.Find("Back").gameObject;
            rb.front = bg.transform.Find("Front").gameObject;
            rb.transGradientBack = rb.transGradientFront = new Gradient();
            Gate(root, "BackgroundTrigger", 0f).mTrigger.Add(bg);

            // The prism: hides, slows time, four cutscenes, then completes the challenge silently.
            var prism = new GameObject("Prism");
            prism.transform.SetParent(root.transform, false);
            GameObject body = Boot.Child(prism, "Body");
            body.AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat("Prism");
            GameObject counter = Boot.Child(prism, "Counter");
            counter.SetActive(false);
            GameObject animated = Boot.Child(prism, "CounterAnimated");
            animated.AddComponent<FeedbackPulse>();
            GameObject wire = Boot.Child(prism, "WireframeFront");
            Boot.Child(wire, "Line0").AddComponent<LineRenderer>().sharedMaterial = PrefabsRace.Mat("PrismWire");
            prism.AddComponent<HackRacerValues>().forceMulti = 0.5f;
            var pl = prism.AddComponent<PrismLogic>();
            pl.prism = body;
            pl.disableList = new List<GameObject> { Group(root, "PrismGuards", true, 1) };
            pl.cutscene1 = "Prism_Inside1";
            pl.cutscene2 = "Prism_Inside2";
            pl.cutscene3 = "Prism_Inside3";
            pl.cutscene4 = "Prism_Inside4";
            pl.prismCounter = counter;
            pl.prismCounterAnimated = animated;
            pl.prismWireframeFront = wire;
            pl.counterAppear = "PrismCounter";
            pl.alarmSound = "PrismAlarm";
            var freeze = new GameObject("DisablePlayer");
            freeze.transform.SetParent(root.transform, false);
            freeze.AddComponent<DisablePlayer>().disableOnLevelLoad = false;
            var gate = Gate(root, "PrismTrigger", 60f);
            gate.mTrigger.Add(freeze);
            gate.mTrigger.Add(prism);
        }

        // ---- helpers ----

        // An object on the ring, turned so its local x runs across the track and y along it.
        static GameObject At(GameObject root, string name, float degrees, float radius)
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            go.transform.position = LevelsRace.OnRing(degrees, radius);
            go.transform.rotation = Quaternion.Euler(0f, 0f, degrees);
            return go;
        }

        // A ToggleActiveTrigger with some plain children.
        static GameObject Group(GameObject root, string name, bool startActive, int children)
        {
            var go = new GameObject(name);
            go.transform.SetParent(root.transform, false);
            for (int i = 0; i < children; i++) Boot.Child(go, name + i).AddComponent<MeshRenderer>().sharedMaterial = PrefabsRace.Mat(name);
            go.AddComponent<ToggleActiveTrigger>().startActive = startActive;
            return go;
        }
    }
}
