/*
 * Activity spinner with a colour, started and stopped explicitly.
 */
namespace WelbeBex.Xplat.UI
{
    public interface ISpinner : IView
    {
        Colour Colour { get; set; }

        void Start();

        void Stop();
    }
}
