namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// A plain view that holds other views, such as a view controller's root view.
    /// </summary>
    public interface IContainerView : IView
    {
    }
}
