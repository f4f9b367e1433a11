// Stands in for Unidecode.NET: letters lose their accents by Unicode decomposition.
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace Unidecode.NET
{
    public static class Unidecoder
    {
        /// <summary>
        /// Latin letters that don't decompose into a base letter and marks.
        /// </summary>
        private static readonly Dictionary<char, string> letters = new Dictionary<char, string>
        {
            { 'ß', "ss" }, { 'æ', "ae" }, { 'Æ', "AE" }, { 'œ', "oe" }, { 'Œ', "OE" }, { 'ø', "o" }, { 'Ø', "O" },
            { 'đ', "d" }, { 'Đ', "D" }, { 'ð', "d" }, { 'Ð', "D" }, { 'ł', "l" }, { 'Ł', "L" }, { 'þ', "th" }, { 'Þ', "TH" }, { 'ı', "i" },
        };

        /// <summary>
        /// Decomposes the text (compatibility forms too, so ligatures and full-width letters
        /// become plain ones) and drops the combining marks, e.g. "Beyoncé" becomes "Beyonce".
        /// </summary>
        public static string Unidecode(this string input)
        {
            if (input == null) return null;

            var result = new StringBuilder(input.Length);
            foreach (var c in input.Normalize(NormalizationForm.FormKD))
            {
                switch (CharUnicodeInfo.GetUnicodeCategory(c))
                {
                    case UnicodeCategory.NonSpacingMark:
                    case UnicodeCategory.SpacingCombiningMark:
                    case UnicodeCategory.EnclosingMark:
                        break;
                    default:
                        result.Append(letters.TryGetValue(c, out var replacement) ? replacement : c.ToString());
                        break;
                }
            }
            return result.ToString();
        }
    }
}
