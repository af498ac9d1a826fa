/*
 * Draws the listener's audio spectrum as columns of UI Image cells. The singleton is instantiated
 * from a Resources prefab. Awake turns drawing off if the scene has no AudioListener, Start
 * whitens every cell, and Update redraws both channels while IsDraw is set. Both channel passes
 * paint the same columns in turn: the left pass maps spectrum bins to columns from first to last,
 * and the right pass maps them from last to first.
 */
using UnityEngine;
using UnityEngine.UI;

namespace FrostweepGames.Plugins.Visualizer
{
    public class AudioVisualizer : MonoBehaviour, IAudioVisualizer
    {
        private static AudioVisualizer _Instance;
        private static object _Sync = new object();

        public static AudioVisualizer Instance
        {
            get
            {
                lock (_Sync)
                {
                    if (_Instance == null)
                    {
                        // The prefab's root must carry an AudioVisualizer; Instantiate runs its
                        // Awake before the component is read.
                        GameObject gameObject = Instantiate(Resources.Load<GameObject>("VisualizationExample"));
                        gameObject.name = "[Singleton] Audio Visualizer";
                        _Instance = gameObject.GetComponent<AudioVisualizer>();
                    }

                    return _Instance;
                }
            }
        }

        [SerializeField]
        private AudioListener audioListener;

        /// <summary>
        /// Cell colors indexed by threshold; needs at least as many entries as each column has
        /// cells.
        /// </summary>
        public Color32[] colors;
        /// <summary>
        /// Amplitude thresholds, one per cell counted from a column's last child; needs at least as
        /// many entries as each column has cells.
        /// </summary>
        public float[] colorBarier;
        public bool IsDraw { get; set; }
        public GameObject[] visualizationColumns;
        /// <summary>
        /// GetSpectrumData needs a power-of-two length of at least 64, so 64 bins per channel.
        /// </summary>
        private float[] _visualizationLeftChannel = new float[64];
        private float[] _visualizationRightChannel = new float[64];

        void Awake()
        {
            // Drawing defaults to on and is switched off only when no listener can be found.
            IsDraw = true;

            if (audioListener == null)
            {
                if (FindObjectOfType<AudioListener>() == null)
                {
                    IsDraw = false;
                }
                else
                {
                    audioListener = FindObjectOfType<AudioListener>();
                }
            }
        }

        void Start()
        {
            for (int i = 0; i < visualizationColumns.Length; i++)
            {
                for (int j = 0; j < visualizationColumns[i].transform.childCount; j++)
                {
                    visualizationColumns[i].transform.GetChild(j).GetComponent<Image>().color = Color.white;
                }
            }
        }

        void Update()
        {
            if (IsDraw)
            {
                VisualizeLeftChannel();
                VisualizeRightChannel();
            }
        }

        private void VisualizeLeftChannel()
        {
            int visualizationColumnsIndex = 0;
            float visualizationChannelValue = float.PositiveInfinity;

            // Channel 0 of the spectrum, with a Hanning window.
            AudioListener.GetSpectrumData(_visualizationLeftChannel, 0, FFTWindow.Hanning);

            for (int columnIndex = 0; columnIndex < visualizationColumns.Length; columnIndex++)
            {
                int colorBariersIndex = 0;

                // Columns past the 64th keep the value of the last bin read.
                if (visualizationColumnsIndex < _visualizationLeftChannel.Length)
                {
                    visualizationChannelValue = _visualizationLeftChannel[visualizationColumnsIndex];
                }

                // Cells are walked from the last child down to child 0, with threshold index 0
                // going to the last child.
                for (int cellIndex = visualizationColumns[columnIndex].transform.childCount - 1; cellIndex >= 0; cellIndex--)
                {
                    if (!float.IsInfinity(visualizationChannelValue) && !float.IsNaN(visualizationChannelValue))
                    {
                        if (visualizationChannelValue >= colorBarier[colorBariersIndex])
                        {
                            visualizationColumns[columnIndex].transform.GetChild(cellIndex).GetComponent<Image>().color = colors[colorBariersIndex];
                        }
                        else
                        {
                            // A cell below its threshold turns white only when every lower-indexed
                            // child is already white. Because lower children are checked before
                            // they are updated this frame, lit cells fade one per frame. For
                            // example, four lit cells facing silence take four frames to clear,
                            // starting from child 0.
                            int counter = 0;

                            for (int i = (cellIndex - 1); i >= 0; i--)
                            {
                                if (visualizationColumns[columnIndex].transform.GetChild(i).GetComponent<Image>().color == Color.white)
                                {
                                    counter++;
                                }
                            }

                            if (counter == cellIndex)
                            {
                                visualizationColumns[columnIndex].transform.GetChild(cellIndex).GetComponent<Image>().color = Color.white;
                            }
                        }
                    }

                    colorBariersIndex++;
                }

                visualizationColumnsIndex++;
            }
        }

        private void VisualizeRightChannel()
        {
            int visualizationColumnsIndex = 0;
            float visualizationChannelValue = float.PositiveInfinity;

            // Channel 1 of the spectrum.
            AudioListener.GetSpectrumData(_visualizationRightChannel, 1, FFTWindow.Hanning);

            // Columns are walked in reverse, so bin 0 goes to the last column; this pass runs
            // after the left one and repaints the same cells.
            for (int columnIndex = (visualizationColumns.Length - 1); columnIndex >= 0; columnIndex--)
            {
                int colorBariersIndex = 0;

                if (visualizationColumnsIndex < _visualizationRightChannel.Length)
                {
                    visualizationChannelValue = _visualizationRightChannel[visualizationColumnsIndex];
                }

                for (int cellIndex = visualizationColumns[columnIndex].transform.childCount - 1; cellIndex >= 0; cellIndex--)
                {
                    if (!float.IsInfinity(visualizationChannelValue) && !float.IsNaN(visualizationChannelValue))
                    {
                        if (visualizationChannelValue >= colorBarier[colorBariersIndex])
                        {
                            visualizationColumns[columnIndex].transform.GetChild(cellIndex).GetComponent<Image>().color = colors[colorBariersIndex];
                        }
                        else
                        {
                            // Uses the same one-cell-per-frame fade as the left channel.
                            int counter = 0;

                            for (int i = (cellIndex - 1); i >= 0; i--)
                            {
                                if (visualizationColumns[columnIndex].transform.GetChild(i).GetComponent<Image>().color == Color.white)
                                {
                                    counter++;
                                }
                            }

                            if (counter == cellIndex)
                            {
                                visualizationColumns[columnIndex].transform.GetChild(cellIndex).GetComponent<Image>().color = Color.white;
                            }
                        }
                    }

                    colorBariersIndex++;
                }

                visualizationColumnsIndex++;
            }
        }
    }
}
