using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace WelbeBex.Xplat.UI.WPF {
    /// <summary>
    /// Finds a family among the font files of a folder beside the program; a family whose files
    /// are not there falls back to the system's message font, so a typeface is always returned.
    /// </summary>
    public class NativeFontProvider : INativeFontProvider {
        /// <summary>
        /// Each folder and family is looked up once, as many views ask for the same fonts.
        /// </summary>
        static readonly Dictionary<string, FontFamily> families = new Dictionary<string, FontFamily>();

        /// <summary>
        /// The face is a weight name such as Regular, Medium or Bold. The size is not part of a WPF
        /// typeface: Font keeps it.
        /// </summary>
        public Typeface LoadFont(string directory, string familyName, string face, float size) {
            var folder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, directory);
            var key = folder + "#" + familyName;
            FontFamily family;
            if (!families.TryGetValue(key, out family)) {
                if (Directory.Exists(folder)) {
                    family = Fonts.GetFontFamilies(folder + Path.DirectorySeparatorChar).FirstOrDefault(f => f.FamilyNames.Values.Contains(familyName));
                }
                family = families[key] = family ?? SystemFonts.MessageFontFamily;
            }
            var weight = (FontWeight)new FontWeightConverter().ConvertFromInvariantString(face);
            return new Typeface(family, FontStyles.Normal, weight, FontStretches.Normal);
        }
    }
}
