/*
 * Helpers over the WPF visual tree: size reads that fall back to the requested size before layout,
 * a parent lookup, and a depth-first search for descendants of a given element type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace WelbeBex.Xplat.UI.WPF {
    public static class WPFExtensions {

        internal static float GetWidth(this FrameworkElement view) {
            var width = view.ActualWidth;
            // ActualWidth is 0 before the first layout pass, so the requested Width is used
            // instead; if no Width was set either, WPF's default of NaN is returned.
            if (width == 0) {
                width = view.Width;
            }
            return (float)width;
        }
        internal static float GetHeight(this FrameworkElement view) {
            var height = view.ActualHeight;
            if (height == 0) {
                height = view.Height;
            }
            return (float)height;
        }

        public static FrameworkElement GetParent(this FrameworkElement element) {
            return (FrameworkElement)VisualTreeHelper.GetParent(element);
        }
        /// <summary>
        /// With no name, returns the first match in search order. With a name, returns the first
        /// match whose Name equals it, or null if none does.
        /// </summary>
        public static TElement FindDescendant<TElement>(this FrameworkElement element, string name = null) where TElement : FrameworkElement {
            var descendants = FindDescendants<TElement>(element);
            if(String.IsNullOrEmpty(name)) {
                return descendants.FirstOrDefault();
            }
            else {
                foreach(var descendant in descendants) {
                    if(descendant.Name == name) {
                        return descendant;
                    }
                }
                return null;
            }
        }
        public static List<TElement> FindDescendants<TElement>(this FrameworkElement element) where TElement : FrameworkElement {
            var descendants = new List<TElement>();
            Action<FrameworkElement> finder = null;
            // Visits children in index order, depth-first. A child of the requested type is
            // collected but its own subtree is not searched, so a match nested inside another
            // match is not returned; all other children are searched recursively.
            finder = (parent) => {
                var count = VisualTreeHelper.GetChildrenCount(parent);
                for(int i=0; i<count; i++) {
                    var child = (FrameworkElement)VisualTreeHelper.GetChild(parent, i);
                    if(child is TElement) {
                        descendants.Add((TElement)child);
                    }
                    else if(child != null) {
                        finder(child);
                    }
                }
            };
            finder(element);
            return descendants;
        }
    }
}
