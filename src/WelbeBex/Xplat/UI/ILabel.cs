/*
 * Text-label contract covering line count, truncation, alignment, font and colour.
 */
namespace WelbeBex.Xplat.UI
{
    /// <summary>
    /// Center is an alias, so Center and Centre name the same value.
    /// </summary>
    public enum HorizontalGravity { Left, Centre, Right, Center = Centre }

    /// <summary>
    /// Centre here aliases Middle, which is not the Centre of HorizontalGravity.
    /// </summary>
    public enum VerticalGravity { Top, Middle, Bottom, Centre = Middle }

    public enum LineTruncation { Clip, Ellipsis }

    public interface ILabel : IView
    {
        int MaximumLines { get; set; }

        LineTruncation LineTruncationMode { get; set; }

        HorizontalGravity HorizontalGravity { get; set; }

        VerticalGravity VerticalGravity { get; set; }

        Font Font { get; set; }

        Colour TextColour { get; set; }

        string Text { get; set; }
    }
}
