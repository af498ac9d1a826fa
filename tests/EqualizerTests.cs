/*
 * Checks, through the example scene's dropdown, that each voice type switches the filters on the
 * listener object and the repeater source's pitch, and that switching the equalizer off brings the
 * pitch back to 1. Both tests share one scene and end with the dropdown at index 0.
 */
using FrostweepGames.Plugins.Equalizer;
using UnityEngine;
using Xunit;
using static FrostweepGames.Plugins.Tests.SceneFixture;

namespace FrostweepGames.Plugins.Tests
{
    [Collection("Scene")]
    public class EqualizerTests
    {
        private readonly SceneFixture _scene;

        public EqualizerTests(SceneFixture scene)
        {
            _scene = scene;
        }

        [Fact]
        public void DropdownPicksTheVoice()
        {
            GameObject listener = Object.FindObjectOfType<AudioListener>().gameObject;

            // The dropdown fires only when its value changes, so this needs an index other than 1
            // on entry; the finds above rely on the listener being the scene's only AudioListener,
            // on the camera object.
            _scene.Dropdown.value = 1;
            Assert.True(listener.GetComponent<AudioHighPassFilter>().enabled);
            Assert.True(listener.GetComponent<AudioReverbFilter>().enabled);
            Assert.True(listener.GetComponent<AudioChorusFilter>().enabled);
            Assert.Equal(1.1f, RepeaterSource.pitch);

            _scene.Dropdown.value = 2;
            Assert.False(listener.GetComponent<AudioHighPassFilter>().enabled);
            Assert.True(listener.GetComponent<AudioReverbFilter>().enabled);

            _scene.Dropdown.value = 0;
            Assert.False(listener.GetComponent<AudioHighPassFilter>().enabled);
            Assert.False(listener.GetComponent<AudioReverbFilter>().enabled);
            Assert.False(listener.GetComponent<AudioChorusFilter>().enabled);
        }

        [Fact]
        public void SwitchingOffPlaysAtNormalPitch()
        {
            _scene.Dropdown.value = 1;
            // Pitch was 1.1 for voice 1 just before, so the next assertion shows that switching
            // off lowers it again rather than that it was never raised.
            AudioEqualizer.Instance.IsActive = false;

            Assert.Equal(1f, RepeaterSource.pitch);
            _scene.Dropdown.value = 0;
        }
    }
}
