using System.Linq;
using System.Windows;
using tordaVel.UI.Views;

namespace WelbeBex.Xplat.UI
{
	/// <summary>
	/// A message with a title and buttons, opened as a dialog over its owner window.
	/// </summary>
	public class Alert
	{
		static Configuration configuration = new Configuration ();

		public string Title { get; set; }

		public string Message { get; set; }

		public AlertViewMode Mode { get; set; }

		public Button PrimaryButton { get; set; }

		public Button[] SecondaryButtons { get; set; }

		public bool Cancellable { get; set; }

		/// <summary>
		/// Receives the index of the button chosen: 0 for the primary button, 1 onwards for the
		/// secondary buttons in order, -1 when the alert closed any other way.
		/// </summary>
		public AlertViewCompletionHandler Closed { get; set; }

		/// <summary>
		/// Shows the alert through AlertView, which blocks until it closes.
		/// </summary>
		public void Open (Window owner)
		{
			owner.ShowAlert (Title, Message, Mode, LabelOf (PrimaryButton), SecondaryButtons?.Select (LabelOf).ToArray (), Cancellable, Closed);
		}

		/// <summary>
		/// Sets the look that every alert opened afterwards shares.
		/// </summary>
		public static void Configure (Configuration configuration)
		{
			Alert.configuration = configuration;
		}

		static string LabelOf (Button button)
		{
			return configuration.UppercaseButtonText ? button?.Label?.ToUpper () : button?.Label;
		}

		public enum ButtonType { Default, Cancel, Destructive }

		public class Button
		{
			public ButtonType Type { get; set; }

			public string Label { get; set; }

			/// <summary>
			/// A plain label makes a Default button.
			/// </summary>
			public static implicit operator Button (string label)
			{
				return new Button { Label = label };
			}
		}

		public class Configuration
		{
			public float CornerRadius { get; set; }

			public Font TitleFont { get; set; }

			public Font MessageFont { get; set; }

			public float ButtonCornerRadius { get; set; }

			public Colour PositiveButtonBackgroundColour { get; set; }

			public Font ButtonFont { get; set; }

			public bool UppercaseButtonText { get; set; }

			public float MaximumWidth { get; set; }
		}
	}
}
