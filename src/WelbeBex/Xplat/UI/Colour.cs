using System;
using System.Windows.Media;
using WelbeBex.Xplat.UI.WPF;
using Math = System.Math;

namespace WelbeBex.Xplat.UI
{
	/// <summary>
	/// ARGB colour of four bytes, compared by its packed 32-bit value.
	/// </summary>
	public struct Colour
	{
		#region Properties

		#region ARGB

		/// <summary>
		/// Gets or sets the alpha. This should be between 0... 255 value.
		/// </summary>
		public byte A { get; set; }
		/// <summary>
		/// Gets or sets the red. This should be between 0... 255 value.
		/// </summary>
		public byte R { get; set; }
		/// <summary>
		/// Gets or sets the green. This should be between 0... 255 value.
		/// </summary>
		public byte G { get; set; }
		/// <summary>
		/// Gets or sets the blue. This should be between 0... 255 value.
		/// </summary>
		public byte B { get; set; }
		#endregion
		/// <summary>
		/// Packs as AARRGGBB; e.g. opaque red gives 0xFFFF0000, which overflows into a negative int
		/// but still compares and hashes consistently.
		/// </summary>
		int Value { get { return (A << 24) + (R << 16) + (G << 8) + B;} }

		public static Colour Black { get { return FromRGB (0, 0, 0); } }

		public static Colour White { get { return FromRGB (255, 255, 255); } }

		public static Colour Transparent { get { return FromARGB (0, 0, 0, 0); } }

		public static Colour Red { get { return FromRGB (255, 0, 0); } }

		public static Colour Green { get { return FromRGB (0, 255, 0); } }

		public static Colour Blue { get { return FromRGB (0, 0, 255); } }

		public static Colour Yellow { get { return FromRGB(255, 255, 0); } }

		#endregion
		static readonly INativeColourProvider provider = new NativeColourProvider();
		#region Public 

		/// <summary>
		/// Sets the alpha.
		/// </summary> 
		public Colour WithAlpha(double alpha) 
		{ 
			// It should be between 0... 255 
			alpha = Math.Max(0,Math.Min(1d, alpha)) * 255;
			return Colour.FromARGB((byte)alpha, this.R, this.G, this.B); 
		} 

		/// <summary>
		/// Creates a lighter colour using a light value of 2.
		/// </summary>
		/// <returns>The lighter shade.</returns>
		public Colour LighterShade()
		{
			return LighterShade(2f);
		}

		/// <summary>
		/// Creates a lighter colour using the light value passed in.
		/// </summary>
		/// <returns>The lighter shade.</returns>
		/// <param name="level">Light value.</param>
		public Colour LighterShade(float level)
		{
			return provider.LighterShade (this, level);
		}

		/// <summary>
		/// Creates a darkier colour using a dark value of 2.
		/// </summary>
		/// <returns>The darker shade.</returns>
		public Colour DarkerShade()
		{
			return DarkerShade(2f);
		}


		/// <summary>
		/// Creates a darker colour based on the level.
		/// </summary>
		/// <returns>The darker shade.</returns>
		/// <param name="level">Light level.</param>
		public Colour DarkerShade(float level)
		{
			return provider.DarkerShade (this, level);
		}

		/// <summary>
		/// Returns a new black or white colors to the revers of the colour to ensure greatest contrast
		/// </summary>
		/// <returns>The black or white.</returns>
		public Colour ContrastingBlackOrWhite()
		{
			return provider.ContrastingBlackOrWhite(this);
		}

		/// <summary>
		/// Creates an image composed of a single pixel with the specified colour
		/// </summary>
		public Image ToImage()
		{
			return this.ToImage(1,1);
		}

		/// <summary>
		/// Creates a standard colour image of the specified with and height using the the colour as the pixel colour
		/// </summary>
		public Image ToImage(int width, int height)
		{
			return Image.FromColour(this, width, height, 1);
		}

		/// <summary>
		/// A new WPF brush of this colour, as the implicit SolidColorBrush conversion gives.
		/// </summary>
		public SolidColorBrush AsBrush()
		{
			return this;
		}

		public override string ToString ()
		{
			return string.Format ("[Colour: A={0}, R={1}, G={2}, B={3}]", A, R, G, B);
		}

		public override bool Equals (object obj)
		{
			if (!(obj is Colour))
				return false;

			return ((Colour)obj).Value == Value;
		}

		public override int GetHashCode ()
		{
			return Value;
		}
		#endregion

		#region Static Public
		/// <summary>
		/// Creates a new Colour using the values passed in.
		/// </summary>
		/// <returns>The ARGB.</returns>
		/// <param name="a">The alpha.</param>
		/// <param name="r">The red.</param>
		/// <param name="g">The green.</param>
		/// <param name="b">The blue.</param>
		public static Colour FromARGB(byte a, byte r, byte g, byte b)
		{ 
			return new Colour () { A = a, R = r, G = g, B = b }; 
		}
		/// <summary>
		/// Creates a new Colour using the values passed in.
		/// </summary>
		/// <returns>The RGB.</returns>
		/// <param name="r">The red.</param>
		/// <param name="g">The green.</param>
		/// <param name="b">The blue.</param>
		public static Colour FromRGB(byte r, byte g, byte b)
		{ 
			return FromARGB(255, r, g, b); 
		}

		/// <summary>
		/// Creates a new Colour with the values of the string.
		/// </summary>
		/// <returns>The string.</returns>
		/// <param name="colourString">Colour string in hex format, must be #RRGGBB or #AARRGGBB format.</param>
		public static Colour FromString(string colourString)
		{ 
			if (string.IsNullOrWhiteSpace(colourString))
			{ 
				throw new ArgumentNullException("colourString"); 
			} 

			colourString = colourString.Trim(); 

			if (colourString[0] == '#') 
			{ 
				// Parses all hex digits after '#'; a non-hex character throws FormatException from
				// Convert.
				long value = Convert.ToInt64(colourString.Substring(1),16); 

				// Convnert to #AARRGGBB
				if (colourString.Length == 7) 
				{ 
					// Set the alpha
					value = value | 0xFF000000; 
				} 
				else if (colourString.Length != 9) 
				{ 
					throw new ArgumentException("Colour string must be in #RRGGBB or #AARRGGBB format.", "colourString"); 
				} 

				// Return the colour value
				return new Colour() 
				{ 
					A = (byte)((value >> 24) & 255),
					R = (byte)((value >> 16) & 255),
					G = (byte)((value >> 8) & 255), 
					B = (byte)(value & 255)
				};
			} 

			// Strings not starting with '#' are rejected.
			throw new ArgumentException("Colour string must be in #RRGGBB or #AARRGGBB format.", "colourString"); 
		} 
		#endregion
		#region operators
		public static bool operator == (Colour a, Colour b)
		{
			return a.Value == b.Value;
		}

		public static bool operator != (Colour a, Colour b)
		{
			return a.Value != b.Value;
		}

		/// <summary>
		/// Conversions to and from WPF Color go through the native provider.
		/// </summary>
		public static implicit operator Color (Colour colour)
		{
			return provider.NativeFromColour(colour);
		}
		public static implicit operator Colour (Color colour)
		{
			return provider.ColourFromNative(colour);
		}

		public static implicit operator SolidColorBrush (Colour colour)
		{
			return new SolidColorBrush (colour);
		}
		#endregion
	}
}
