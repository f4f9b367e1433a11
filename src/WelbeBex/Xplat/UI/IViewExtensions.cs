using System;
using System.Drawing.Printing;
using System.Windows;
using WelbeBex.Xplat.UI.WPF;

namespace WelbeBex.Xplat.UI {
    /// <summary>
    /// Extension methods for the <see cref="WelbeBex.Xplat.UI.IView"/>
    /// </summary>
    public static class IViewExtensions {
        /// <summary>
        /// Converts the xplat <see cref="WelbeBex.Xplat.UI.IView"/> into its native equivalent.
        /// </summary>
        /// <returns>The native view.</returns>
        /// <param name="view">The xplat view to to convert.</param>
        /// <param name="configurationDelegate">Optionally set a configuration delegate that will be applied to the native view before it is returned.</param>
        public static TView AsNative<TView>(this IView view, ViewConfigurationDelegate<TView> configurationDelegate = null) where TView : class {
            // A null view raises NullReferenceException from view.GetType() in the message, not
            // InvalidOperationException.
            var nativeView = view as TView;
            if (nativeView == null) {
                throw new InvalidOperationException(string.Format("View of type '{0}' could not be cast to type {1}", view.GetType(), typeof(TView)));
            }
            // The delegate runs only after the cast succeeds, so it never receives null.
            configurationDelegate?.Invoke(nativeView);
            return nativeView;
        }

        /// <summary>
        /// Every native WPF view here is a FrameworkElement, so this is the usual conversion.
        /// </summary>
        public static FrameworkElement AsNative(this IView view, ViewConfigurationDelegate<FrameworkElement> configurationDelegate = null) {
            return view.AsNative<FrameworkElement>(configurationDelegate);
        }
    }
}
