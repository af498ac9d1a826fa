/*
 * Declares a visualizer with one flag that switches its drawing on or off.
 */
namespace FrostweepGames.Plugins.Visualizer
{
    public interface IAudioVisualizer
    {
        bool IsDraw { get; set; }
    }
}
