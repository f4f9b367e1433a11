/*
 * A list view pulls its content from a binder rather than holding data. The binder reports how
 * many rows each section has, creates a row for a requested type and fills a given row for a
 * RowPath. NotifyDataChanged tells the view that the binder's data has changed.
 */
namespace WelbeBex.Xplat.UI
{
    using System;
    using System.Collections.Generic;

    public interface IListView : IView
    {
        IListViewBinder Binder { get; set; }
        bool HideRowSeparators { get; set; }
        Colour RowSeparatorColour { get; set; }
        List<IListViewRow> VisibleRows { get; }
        IView HeaderView { get; set; }
        IView FooterView { get; set; }
        void NotifyDataChanged();
        /// <summary>
        /// Looks up the row shown for a section and row position.
        /// </summary>
        IListViewRow GetRowAtPath(RowPath rowPath);
    }

    public interface IListViewSectionHeader : IView
    {
        ILabel TextLabel { get; }
    }

    public interface IListViewRow : IView
    {
        Colour HighlightedBackgroundColour { get; set; }
        IImageView ImageView { get; }
        ILabel TextLabel { get; }
        ILabel DetailTextLabel { get; }
        IView AccessoryView { get; set; }
    }

    public interface IListViewBinder
    {
        int GetRowCount(int section);

        IListViewRow CreateRow(Type rowType);

        /// <summary>
        /// The row passed in comes from CreateRow and is filled for the given path.
        /// </summary>
        void BindRow(RowPath rowPath, IListViewRow row);
    }
}
