using System.Collections.Generic;

namespace tordaVel.UI.Controllers
{
	/// <summary>
	/// Navigation stack of ViewController instances: the property reads or replaces the stack, and
	/// the methods replace, push or pop with optional animation.
	/// </summary>
	public interface INavigationController
	{
		List<ViewController> ViewControllers { get; set; }

		void SetViewControllers(List<ViewController> viewControllers, bool animated);
		void PushViewController(ViewController viewController, bool animated);
		void PopViewController(bool animated);
	}
}
