/*
 * Lets code holding any UIElement create a TView through ViewFactory, passing on the optional
 * configuration delegate.
 */
using System.Windows;
using WelbeBex.Xplat.UI;

namespace WelbeBex.Xplat.UI
{
	public static class WPFExtensions
	{
		public static TView CreateView<TView> (this UIElement element, ViewConfigurationDelegate<TView> configurationDelegate = null)
			where TView : class, IView
		{
			return ViewFactory.CreateView<TView> (configurationDelegate);
		}
	}
}
