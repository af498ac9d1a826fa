using FrostweepGames.Plugins.Examples;
using FrostweepGames.Plugins.Visualizer;
using UnityEngine;
using UnityEngine.UI;

namespace FrostweepGames.Plugins.ExampleHost
{
    /// <summary>
    /// The host's part: builds the objects that the example scene and the VisualizationExample prefab hold
    /// in Unity, since scenes and prefabs are not written here.
    /// </summary>
    public static class ExampleScene
    {
        public const int Columns = 16;
        public const int Cells = 8;

        /// <summary>
        /// The microphone is a WAV file; null means no microphone.
        /// </summary>
        public static Dropdown Build(string microphone)
        {
            Microphone.devices = microphone == null ? new string[0] : new[] { microphone };
            new GameObject("Main Camera").AddComponent<AudioListener>();
            Dropdown dropdown = new GameObject("Voice Type Dropdown").AddComponent<Dropdown>();
            BuildVisualizationPrefab();

            // Inactive until its field is set, as a scene load sets serialized fields before Awake.
            var example = new GameObject("Example");
            example.SetActive(false);
            example.AddComponent<Example>().voiceTypeDropdown = dropdown;
            example.SetActive(true);
            return dropdown;
        }

        private static void BuildVisualizationPrefab()
        {
            var root = new GameObject("VisualizationExample");
            Resources.Add("VisualizationExample", root);
            AudioVisualizer visualizer = root.AddComponent<AudioVisualizer>();
            visualizer.visualizationColumns = new GameObject[Columns];
            visualizer.colors = new Color32[Cells];
            visualizer.colorBarier = new float[Cells];

            // From green at the bottom cell to red at the top; each cell needs twice the level of the one below.
            for (int cell = 0; cell < Cells; cell++)
            {
                visualizer.colors[cell] = new Color32((byte)(cell * 255 / (Cells - 1)), (byte)(255 - cell * 255 / (Cells - 1)), 0, 255);
                visualizer.colorBarier[cell] = 0.005f * (1 << cell);
            }

            for (int column = 0; column < Columns; column++)
            {
                visualizer.visualizationColumns[column] = new GameObject("Column " + column);
                visualizer.visualizationColumns[column].transform.SetParent(root.transform);

                for (int cell = 0; cell < Cells; cell++)
                {
                    var image = new GameObject("Cell " + cell);
                    image.transform.SetParent(visualizer.visualizationColumns[column].transform);
                    image.AddComponent<Image>();
                }
            }
        }

        public static int[] LitCells()
        {
            GameObject[] columns = AudioVisualizer.Instance.visualizationColumns;
            var lit = new int[columns.Length];

            for (int column = 0; column < columns.Length; column++)
            {
                for (int cell = 0; cell < columns[column].transform.childCount; cell++)
                {
                    if (columns[column].transform.GetChild(cell).GetComponent<Image>().color != Color.white)
                        lit[column]++;
                }
            }

            return lit;
        }
    }
}
