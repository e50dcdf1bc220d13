using CUL.UI;
using DarkTonic.MasterAudio;
using Host;
using StandIn;
using UnityEngine;
using Xunit;

namespace Game.Tests
{
    // Settings and the front end's aids: the render-effects toggle, the device quality tier, the sound level.
    public class SettingsTests : HostTest
    {
        const string QualityKey = "m_currentPlatformQuality";

        public SettingsTests() : base("settings") { }

        // Boots to the title (choosing English on a first launch).
        static RenderRigManager BootToTitle()
        {
            BootAndRunOneSecond();
            if (State == GameManager.GameState.Language) PickEnglish();
            Assert.Equal(GameManager.GameState.Title, State);
            return RenderRigManager.instance;
        }

        static bool EffectsOn(RenderRigManager rig)
        {
            bool[] on = { rig.chromatic.enabled, rig.bloom.enabled, rig.scanline.activeSelf, rig.reflection.activeSelf,
                rig.finalCamera.enabled, rig.fxCamera.GetComponent<Camera>().enabled };
            Assert.All(on, b => Assert.Equal(on[0], b));
            return on[0];
        }

        [Fact]
        public void TheEffectsToggleSavesAndAppliesTheSetting()
        {
            RenderRigManager rig = BootToTitle();
            if (!PlayerData.instance.GetRenderConfig().HasValue)
            {
                rig.StartCoroutine(rig.BeginBenchmark(true));
                Engine.Run(8f);
            }
            // The stand-in runs at 60 fps: the benchmark climbs to full resolution with every effect.
            Assert.Contains("\"rScale\":1,\"rQuality\":15,\"disableRenderFX\":false", SavedPlayerSettings());
            Assert.True(EffectsOn(rig));

            Click(Nav + "TitleUI/RenderFXButton");
            Assert.True(PlayerData.instance.GetSettings().disableRenderFX);
            Assert.Contains("\"disableRenderFX\":true", SavedPlayerSettings());
            Assert.False(EffectsOn(rig));
            var fxButton = ScriptRunner.Find(Nav + "TitleUI/RenderFXButton").GetComponent<UnityEngine.UI.Button>();
            Assert.Equal(Color.grey, fxButton.colors.normalColor);

            rig = BootToTitle(); // a restart applies the saved setting
            Assert.False(EffectsOn(rig));
            Click(Nav + "TitleUI/RenderFXButton");
            Assert.True(EffectsOn(rig));
            Assert.Contains("\"disableRenderFX\":false", SavedPlayerSettings());
        }

        [Fact]
        public void TheQualityTierIsChosenOnceThenReused()
        {
            BootToTitle();
            // Measured on this machine: any tier, but the one saved, and the glow shows from High up.
            PlatformQualityLevel chosen = MonoSingleton<PlatformQualityManager>.Instance.CurrentPlatformQuality;
            Assert.Equal((int)chosen, PlayerPrefs.GetInt(QualityKey));
            Assert.Equal(chosen >= PlatformQualityLevel.High, GameObject.Find(Nav + "TitleUI/TitleGlow") != null);

            // As if an earlier launch had chosen a tier on the glow's other side: it is not measured again.
            PlatformQualityLevel saved = chosen >= PlatformQualityLevel.High ? PlatformQualityLevel.Medium : PlatformQualityLevel.Ultra;
            PlayerPrefs.SetInt(QualityKey, (int)saved);
            BootToTitle();
            Assert.Equal(saved, MonoSingleton<PlatformQualityManager>.Instance.CurrentPlatformQuality);
            Assert.Equal((int)saved, PlayerPrefs.GetInt(QualityKey));
            Assert.Equal(saved >= PlatformQualityLevel.High, GameObject.Find(Nav + "TitleUI/TitleGlow") != null);
        }

        static float Volume(string group) =>
            MasterAudio.GrabGroup(group).GetComponentInChildren<AudioSource>(true).volume;

        [Fact]
        public void SoundOffSilencesTheNextSoundAndTheFinalesDuckLowersThenRestoresTheLevel()
        {
            Race("Level_34");
            Hold("TurnLeft"); // the racer thrusts: its engine loop fades in
            Engine.Run(0.5f);
            Assert.True(Volume("RacerEngine") > 0f);

            Click(Hud + "Pause");
            Engine.Run(1f);
            Click(Buttons + "Audio/SfxOff");
            Assert.Equal(0f, Volume("RacerEngine"));
            Click(Buttons + "Resume");
            Player.GetComponent<Racer>().Restart();
            Engine.Run(0.5f);
            Assert.Equal(0f, Volume("RacerReset"));
            Assert.Equal(0f, Volume("RacerEngine"));
            Click(Hud + "Pause");
            Engine.Run(1f);
            Click(Buttons + "Audio/SfxOn");
            Assert.True(Volume("RacerEngine") > 0f);
            Click(Buttons + "Resume");

            // Through the background's gate (braking): after its delay the sounds fade out; they come back as the level goes.
            Hold("TurnRight");
            Player.GetComponent<Racer>().TeleportRacer(LevelsRace.OnRing(-2f, LevelsRace.MidRadius), Quaternion.Euler(0f, 0f, -2f));
            Player.GetComponent<Rigidbody2D>().velocity = Quaternion.Euler(0f, 0f, -2f) * Vector3.up * 10f;
            Engine.Run(4.5f);
            Assert.InRange(MasterAudio.MasterVolumeLevel, 0.1f, 0.9f);
            Engine.Run(2f);
            Assert.Equal(0f, MasterAudio.MasterVolumeLevel);
            Click(Hud + "Pause");
            Engine.Run(1f);
            Click(Buttons + "Quit");
            RunUntil(() => State == GameManager.GameState.GalaxyMap, 5f);
            Assert.Equal(1f, MasterAudio.MasterVolumeLevel);
        }
    }
}
