using WelbeBex.Xplat.UI;

namespace tordaVel.UI.Controllers
{
	/// <summary>
	/// View lifecycle contract in which every stage is split into a Shared and a Native method
	/// pair: load, post-load, will and did appear, will and did disappear, and unload, the
	/// transition stages taking an animated flag. It also exposes the title, root container view,
	/// owning NavigationController and keyboard presentation for a focused view.
	/// </summary>
	public interface IViewController
	{
		string Title { get; set; }
		IContainerView View { get; }
		NavigationController NavigationController { get; }

		void ViewDidLoadShared();
		void ViewDidLoadNative();

		void PostViewDidLoadShared();
		void PostViewDidLoadNative();

		void ViewWillAppearShared(bool animated);
		void ViewWillAppearNative(bool animated);

		void ViewDidAppearShared(bool animated);
		void ViewDidAppearNative(bool animated);

		void ViewWillDisappearShared(bool animated);
		void ViewWillDisappearNative(bool animated);

		void ViewDidDisappearShared(bool animated);
		void ViewDidDisappearNative(bool animated);

		void ViewDidUnloadShared();
		void ViewDidUnloadNative();

		void PresentKeyboard(IView focussedView);
		void DismissKeyboard();
	}
}
