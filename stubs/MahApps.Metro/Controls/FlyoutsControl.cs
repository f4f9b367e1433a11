// Stands in for MahApps.Metro's FlyoutsControl: the layer of a MetroWindow that holds its Flyouts.
using System.Windows;
using System.Windows.Controls;

namespace MahApps.Metro.Controls
{
    /// <summary>
    /// Lays its Flyouts on top of each other in one cell, each aligned to its own edge.
    /// </summary>
    public class FlyoutsControl : ItemsControl
    {
        static FlyoutsControl()
        {
            ItemsPanelProperty.OverrideMetadata(typeof(FlyoutsControl), new FrameworkPropertyMetadata(new ItemsPanelTemplate(new FrameworkElementFactory(typeof(Grid)))));
        }
    }
}
