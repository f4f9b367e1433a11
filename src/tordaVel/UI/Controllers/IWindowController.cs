namespace tordaVel.UI.Controllers
{
	/// <summary>
	/// View controller for a window, also told when it becomes active.
	/// </summary>
	public interface IWindowController : IViewController
	{
		void DidBecomeActive();
	}
}
