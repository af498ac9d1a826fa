/*
 * Checks that the example scene, built without a microphone and run for two seconds by the shared
 * fixture, starts no recording and writes nothing to the console.
 */
using Xunit;

namespace FrostweepGames.Plugins.Tests
{
    [Collection("Scene")]
    public class ExampleTests
    {
        private readonly SceneFixture _scene;

        public ExampleTests(SceneFixture scene)
        {
            _scene = scene;
        }

        [Fact]
        public void WithNoMicrophoneNothingStarts()
        {
            Assert.False(_scene.MicrophoneStarted);
            Assert.Equal(string.Empty, _scene.StartLog);
        }
    }
}
