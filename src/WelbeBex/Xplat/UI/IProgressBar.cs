/*
 * Progress bar whose progress is set directly or through SetProgress with a choice of animation.
 */
namespace WelbeBex.Xplat.UI
{
    public interface IProgressBar : IView
    {
        float Progress { get; set; }
        void SetProgress(float progress, bool animated);
    }
}
