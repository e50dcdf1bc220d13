using Host;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Game.Tests
{
    public class EngineLoopTests : HostTest
    {
        public EngineLoopTests() : base("engine-loop") { }

        [Fact]
        public void ImageFadeRunsItsCoroutineOnTheHostLoopAndDisablesTheImage()
        {
            Boot.Start();
            var go = new GameObject("Fader", typeof(Image));
            var fade = go.AddComponent<ImageFadeInOut>();
            fade.transitionTime = 0.5f;
            fade.disableOnInvisible = true;

            fade.Fade(false);
            Engine.Run(0.25f);
            float half = go.GetComponent<Image>().color.a;
            Assert.InRange(half, 0.3f, 0.7f);
            Assert.True(go.activeSelf);

            Engine.Run(0.5f);
            Assert.Equal(0f, go.GetComponent<Image>().color.a);
            Assert.False(go.GetComponent<Image>().enabled);
            Assert.False(go.activeSelf);
        }
    }
}
