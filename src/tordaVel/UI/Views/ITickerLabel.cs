using WelbeBex.Xplat.UI;

namespace tordaVel.UI.Views
{
	/// <summary>
	/// Text label whose font, text colour and text can be read and set.
	/// </summary>
	public interface ITickerLabel
	{
		Font Font { get; set; }
		Colour TextColour { get; set; }
		string Text { get; set; }
	}
}
