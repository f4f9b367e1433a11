/*
 * Creates cross-platform views. Each supported view interface maps to its WPF class, and a
 * concrete class type is built through its parameterless constructor. Every created view gets its
 * defaults before the caller's configuration delegate runs. An interface with no mapping ends in
 * an InvalidOperationException.
 */
using System;
using System.Reflection;
using System.Windows;
using WelbeBex.Xplat.UI.WPF;

namespace WelbeBex.Xplat.UI {
    public static class ViewFactory {
        internal static TView CreateView<TView>(ViewConfigurationDelegate<TView> configurationDelegate = null) where TView : class, IView {
            TView view = null;
            var viewType = typeof(TView);
            // Types are matched exactly, so an interface that derives from one of these is not
            // handled and falls through to the exception.
            if (viewType == typeof(IImageButton)) {
                view = new XImageButton() as TView;
            }
            else if (viewType == typeof(IImageView)) {
                view = new XImageView() as TView;
            }
            else if (viewType == typeof(ILabel)) {
                view = new XLabel() as TView;
            }
            else if (viewType == typeof(IListView)) {
                view = new XListView() as TView;
            }
            else if (viewType == typeof(IListViewRow)) {
                view = new XListViewRow() as TView;
            }
            else if (viewType == typeof(IListViewSectionHeader)) {
                view = new XListViewSectionHeader() as TView;
            }
            else if (viewType == typeof(IProgressBar)) {
                view = new XProgressBar() as TView;
            }
            else if (viewType == typeof(IContainerView)) {
                view = new XContainerView() as TView;
            }
            else if (viewType == typeof(ISlider)) {
                view = new XSlider() as TView;
            }
            else if (viewType == typeof(ISpinner)) {
                view = new XSpinner() as TView;
            }
            else if (viewType == typeof(ITextButton)) {
                view = new XTextButton() as TView;
            }
            else if (viewType == typeof(ITextField)) {
                view = new XTextField() as TView;
            }
            else if (viewType == typeof(IToggleSwitch)) {
                view = new XToggleSwitch() as TView;
            }
            else if (!viewType.IsInterface) {
                var args = new object[] { };

                try {
                    view = (TView)Activator.CreateInstance(viewType, args);
                }
                catch (TargetInvocationException ex) {
                    // An exception thrown inside the constructor arrives wrapped in
                    // TargetInvocationException; the inner exception is rethrown so callers see
                    // the real error.
                    throw ex.InnerException ?? ex;
                }
            }
            if (view != null) {
                // Defaults are applied first so that anything the delegate sets overrides them.
                view.ConfigureDefaults();
                configurationDelegate?.Invoke(view);
                return view;
            }
            else {
                throw new InvalidOperationException(string.Format("Creation of '{0}' instances has not been implemented.", typeof(TView).FullName));
            }
        }
    }
}
