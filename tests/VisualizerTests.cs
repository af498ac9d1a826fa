/*
 * Plays a generated tone through the example scene's visualizer, then checks that column 3 lights
 * a bottom-anchored run of cells and shrinks frame by frame after the sound stops.
 */
using System.Collections.Generic;
using FrostweepGames.Plugins.ExampleHost;
using FrostweepGames.Plugins.Visualizer;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using static FrostweepGames.Plugins.Tests.SceneFixture;

namespace FrostweepGames.Plugins.Tests
{
    [Collection("Scene")]
    public class VisualizerTests
    {
        [Fact]
        public void ToneLightsItsColumnAndTheBarFalls()
        {
            AudioSource source = new GameObject("Tone").AddComponent<AudioSource>();
            source.clip = AudioClip.Create("Tone", 44100, 1, 44100, false);
            source.clip.SetData(Tone((1f, 0.5f)), 0);
            source.Play();
            Run(0.5f);

            Transform column = AudioVisualizer.Instance.visualizationColumns[3].transform;
            int lit = ExampleScene.LitCells()[3];
            // The range asks for a clearly raised bar that is still short of full, so the later
            // fall can be seen.
            Assert.InRange(lit, 3, ExampleScene.Cells - 1);

            for (int cell = 0; cell < ExampleScene.Cells; cell++)
            {
                // Lit cells are the last children, so with 8 cells and lit 5, children 3 to 7 are
                // colored and 0 to 2 stay white.
                Assert.Equal(cell >= ExampleScene.Cells - lit, column.GetChild(cell).GetComponent<Image>().color != Color.white);
            }

            source.Stop();
            var heights = new List<int>();

            // Heights are recorded after one frame and after two.
            for (int frame = 0; frame < 2; frame++)
            {
                Run(1 / 60f);
                heights.Add(ExampleScene.LitCells()[3]);
            }

            // One cell for each pass: both channels' passes paint the column.
            Assert.Equal(new[] { lit - 2, lit - 4 }, heights);
        }
    }
}
