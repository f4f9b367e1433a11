/*
 * A bordered, rounded text button with its own text and background colours for the highlighted
 * state, an enabled flag and an Actioned event.
 */
namespace WelbeBex.Xplat.UI
{
    using System;

    public interface ITextButton : IView
    {
        float BorderWidth { get; set; }

        Colour BorderColour { get; set; }

        float CornerRadius { get; set; }

        Colour HighlightedBackgroundColour { get; set; }

        Colour HighlightedTextColour { get; set; }

        Font Font { get; set; }

        Colour TextColour { get; set; }

        string Text { get; set; }

        bool IsEnabled { get; set; }

        event EventHandler Actioned;
    }
}
