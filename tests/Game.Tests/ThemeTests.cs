/*
 * Checks ThemeManager's colour lerps and the background grids coloured by themes, in a bare world
 * that Engine.Reset rebuilds for each test. The lerp test counts ThemeChanged events and compares
 * colours mid-way. The grid test reads GridFactory's private line by reflection to check its
 * colours and segment count. The seed test loads a background prefab under an
 * OverrideBackgroundRandomSeed to show that a seed fixes every grid layer.
 */
using System.Collections.Generic;
using System.Reflection;
using StandIn;
using UnityEngine;
using Vectrosity;
using Xunit;

namespace Game.Tests
{
    public class ThemeTests
    {
        static ThemeManager NewWorld()
        {
            // Clears the previous test's world; then a MainCamera-tagged camera at z -400 is in
            // place before the ThemeManager is added.
            Engine.Reset();
            var cam = new GameObject("Main Camera", typeof(Camera)) { tag = "MainCamera" };
            cam.transform.position = new Vector3(0, 0, -400);
            return new GameObject("Managers").AddComponent<ThemeManager>();
        }

        /// <summary>
        /// Reads the private "line" field by reflection; if the field is gone, GetField yields null
        /// and GetValue throws.
        /// </summary>
        static VectorLine MajorLine(GridFactory g) =>
            (VectorLine)typeof(GridFactory).GetField("line", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(g);

        [Fact]
        public void ALerpRaisesTheEventOnTheWayLeavesTheDefinitionsAndMayRunOnUnscaledTime()
        {
            ThemeManager tm = NewWorld();
            ThemeDefinition from = tm.GetCurrentTheme(), tut = ThemeDefinition.Find("tut");
            Assert.Equal("_default", from.name);
            var seen = new List<Color>();
            System.Action onChange = () => seen.Add(ThemeManager.instance.GetCurrentTheme().racerEngineCol);
            // Removed in finally, so a failed assertion does not leave the handler on the static
            // event for later tests.
            ThemeManager.Event_ThemeManager_ThemeChanged += onChange;
            try
            {
                tm.LerpToTheme("tut", 1f, false);
                Engine.Run(0.5f);
                Color mid = tm.GetCurrentTheme().racerEngineCol;
                // Half-way through a one-second lerp, the event has fired more than ten times and
                // the colour differs from both ends. The stored _default definition is still the
                // same object.
                Assert.True(seen.Count > 10);
                Assert.NotEqual(from.racerEngineCol, mid);
                Assert.NotEqual(tut.racerEngineCol, mid);
                Assert.Same(from, ThemeDefinition.Find("_default"));

                // A lerp on unscaled time ends while the game's time stands still.
                Time.timeScale = 0f;
                tm.LerpToTheme("prismError", 0.05f, true);
                Engine.Run(0.1f);
                Assert.Equal("prismError", tm.GetCurrentTheme().name);
            }
            finally { ThemeManager.Event_ThemeManager_ThemeChanged -= onChange; }
        }

        [Fact]
        public void GridTakesTheNewThemeColourAndSurvivesBeingReEnabled()
        {
            ThemeManager tm = NewWorld();
            var bg = new GameObject("Background").AddComponent<BackgroundManager>();
            bg.OverrideSeed(2); // first layer square
            Engine.Step();
            GridFactory grid = bg.GetComponentInChildren<GridFactory>();

            tm.LerpToTheme("prismDark", 0.2f, false);
            Engine.Run(0.3f);
            VectorLine line = MajorLine(grid);
            // The expected colour is the grid's own colour times prismDark's grid tint, compared
            // on RGB only. There is one colour per two points, so one per segment.
            Color32 expected = grid.gridlineColor * ThemeDefinition.Find("prismDark").grid;
            Assert.Equal((expected.r, expected.g, expected.b), (line.colors[0].r, line.colors[0].g, line.colors[0].b));
            Assert.Equal(line.points3.Count / 2, line.colors.Count);

            // Turning the grid off and on must leave a line whose colours still match its segment
            // count.
            grid.gameObject.SetActive(false);
            grid.gameObject.SetActive(true);
            Assert.NotNull(MajorLine(grid));
            Assert.Equal(MajorLine(grid).points3.Count / 2, MajorLine(grid).colors.Count);
        }

        static string Describe(BackgroundManager bg)
        {
            // Joins each layer's shape, depth, rotation, spacing, minor line count and colour, so
            // two backgrounds compare equal only when every layer matches.
            string s = "";
            foreach (GridFactory g in bg.GetComponentsInChildren<GridFactory>())
                s += g.gridShape + " " + g.depth + " " + g.rotation + " " + g.gridlineSpacing + " " + g.minorGridlinesBetween + " " + g.gridlineColor + ";";
            return s;
        }

        // As a level load does: the level's seed override and LevelManager's copy of the prefab.
        static string LoadLevel(GameObject prefab, int seed)
        {
            var level = new GameObject("Level");
            level.AddComponent<OverrideBackgroundRandomSeed>().seed = seed;
            GameObject bg = Object.Instantiate(prefab);
            // 0.1 s lets the copy build its grids. The destroys and a Step clear both objects
            // before the next load.
            Engine.Run(0.1f);
            string s = Describe(bg.GetComponent<BackgroundManager>());
            Object.Destroy(level);
            Object.Destroy(bg);
            Engine.Step();
            return s;
        }

        [Fact]
        public void AFixedSeedGivesTheSameBackgroundTwice()
        {
            NewWorld();
            GameObject prefab = Prefabs.Build("BackgroundManager", go => go.AddComponent<BackgroundManager>());
            string a = LoadLevel(prefab, 42);
            // A non-empty description means grids were built; seed 42 gives the same layout twice,
            // and seed 7 gives another.
            Assert.NotEqual("", a);
            Assert.Equal(a, LoadLevel(prefab, 42));
            Assert.NotEqual(a, LoadLevel(prefab, 7));
        }
    }
}
