/*
 * An editable text view with border, corner radius, font, colours, placeholder text and alignment,
 * plus multi-line and masked-input flags. It raises TextChanged.
 */
namespace WelbeBex.Xplat.UI
{
    using System;

    public interface ITextField : IView
    {
        float BorderWidth { get; set; }

        Colour BorderColour { get; set; }

        float CornerRadius { get; set; }

        Font Font { get; set; }

        Colour TextColour { get; set; }

        string Text { get; set; }

        Colour PlaceholderTextColour { get; set; }

        string PlaceholderText { get; set; }

        HorizontalGravity HorizontalGravity { get; set; }

        VerticalGravity VerticalGravity { get; set; }

        bool IsMultiLine { get; set; }

        /// <summary>
        /// When true, the view hides the characters the user types, as in a password field.
        /// </summary>
        bool IsMasked { get; set; }

        event EventHandler<TextChangedEventArgs> TextChanged;
    }
}
