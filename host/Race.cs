// The editor's part for racing: prefabs, the racing UI view and the level scenes, built in code.
using UnityEngine;

namespace Host
{
    public static class Race
    {
        // Fills GameManager's prefab references (racer, ghost racer, ChallengeManager, background manager, FX).
        public static void BuildPrefabs(GameManager gm) => PrefabsRace.Build(gm);

        // Builds the RacingUI view under the navigation controller.
        public static void BuildRacingUI(Transform navigation) => RacingUI.Build(navigation);

        // Registers a scene builder for every SceneName of the challenge table.
        public static void RegisterLevels() => LevelsRace.Register();
    }
}
