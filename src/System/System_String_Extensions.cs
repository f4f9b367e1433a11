using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Globalization;
using Unidecode.NET;


namespace System {
	/// <summary>
	/// This skips the runtime security stack walk on each StrCmpLogicalW call.
	/// </summary>
	[System.Security.SuppressUnmanagedCodeSecurity()]
	public static class System_String_Extensions {

		[DllImport( "shlwapi.dll", CharSet = CharSet.Unicode )]
		static extern int StrCmpLogicalW ( string psz1, string psz2 );

		public static string ComparableString ( this string str ) {
			if ( str == null ) return null;
			// Unidecode transliterates to ASCII, so accented letters compare like their plain
			// forms, e.g. "Émile" is compared as "EMILE".
			str = str.Trim().Unidecode().ToUpperInvariant();
			// Articles are stripped after uppercasing, once each and THE before A, so "the a team"
			// becomes "TEAM".
			if ( str.StartsWith( "THE " ) ) str = str.Substring( 4 );
			if ( str.StartsWith( "A " ) ) str = str.Substring( 2 );
			return str;
		}

		public static char ComparableChar ( this string str ) {
			// The string must be non-empty, because First throws on an empty one.
			var ch = ( char ) str.First();
			// ASCII letters come back unchanged and keep their case; ASCII digits map to '#', and
			// everything else maps to '?'.
			if ( ch >= 65 && ch <= 90 || ch >= 97 && ch <= 122 ) {
				return ch;
			} else if ( ch >= 48 && ch <= 57 ) {
				return '#';
			}
			return '?';
		}

		public static int NaturalCompareTo ( this string a, string b ) {
			// A null string sorts before any non-null string, and two nulls are equal.
			if ( a == null && b == null ) return 0;
			if ( a == null && b != null ) return -1;
			if ( a != null && b == null ) return 1;
			// Both sides are normalised first, so "The Beatles" and "beatles" compare equal.
			a = a.ComparableString();
			b = b.ComparableString();
			
			// StrCmpLogicalW is the Windows shell comparison that orders digit runs by numeric
			// value, so "Track 2" comes before "Track 10"; it needs shlwapi.dll, so this only runs
			// on Windows.
			return StrCmpLogicalW( a, b );
		}

		static int CompareNatural ( string strA, string strB ) {
			var ci = System.Globalization.CultureInfo.CurrentUICulture;
			var opts = CompareOptions.OrdinalIgnoreCase;
			var compareInfo = ci.CompareInfo;
			var result = 0;
			var ii = 0;
			var jj = 0;
			var resultDepth = 0;
			while (ii < strA.Length && jj < strB.Length) {
				var isDigitA = Char.IsDigit(strA[ii]);
				var isDigitB = Char.IsDigit(strB[jj]);

				if (isDigitA != isDigitB) {
					return compareInfo.Compare(strA, ii, strB, jj, opts);
				}
				
				if (!isDigitA && !isDigitB){
					int endMarkerA = ii + 1;
					while (endMarkerA < strA.Length && !char.IsDigit(strA[endMarkerA])) endMarkerA++;
					int endMarkerB = jj + 1;
					while (endMarkerB < strB.Length && !char.IsDigit(strB[endMarkerB])) endMarkerB++;
							
					var currentResult = compareInfo.Compare(strA, ii, endMarkerA - ii, strB, jj, endMarkerB - jj, opts);
					if (currentResult != 0) {
						string subStrA = strA.Substring(ii, endMarkerA - ii);
						string subStrB = strB.Substring(jj, endMarkerB - jj);
						if (compareInfo.Compare(subStrA + "1", subStrB + "2", opts) == compareInfo.Compare(subStrA + "2", subStrB + "1", opts)) {
							return compareInfo.Compare(strA, ii, strB, jj, opts);
						}
		
						if (resultDepth < 1) {
							result = currentResult;
							resultDepth = 1;
						}
					}

					ii = endMarkerA;
					jj = endMarkerB;
					continue;
				}
				
				// Special case for numbers.  We are going to skip over any series of leading zeros
				// It's possible that a string such as "00000002" is greater than a string such as "0000010" so we will continue to compare numbers after
				// we've reached a non-zero char.
				char nextCharA = (char)(strA[ii] - (int)Char.GetNumericValue(strA[ii]));
				char nextCharB = (char)(strB[jj] - (int)Char.GetNumericValue(strB[jj]));

				int endZeroMarkerA = ii;
				while (endZeroMarkerA < strA.Length && strA[endZeroMarkerA] == nextCharA) ++endZeroMarkerA;
				int endZeroMarkerB = jj;
				while (endZeroMarkerB < strB.Length && strB[endZeroMarkerB] == nextCharB) ++endZeroMarkerB;
						
				int diff = 0;
				bool isDigitAStart;
				bool isDigitBStart;
				do {
					isDigitAStart = endZeroMarkerA < strA.Length && Char.IsDigit(strA[endZeroMarkerA]);
					isDigitBStart = endZeroMarkerB < strB.Length && Char.IsDigit(strB[endZeroMarkerB]);
					var strAValue = (isDigitAStart ? (int)Char.GetNumericValue(strA[endZeroMarkerA]) : 0);
					var strBValue = (isDigitBStart ? (int)Char.GetNumericValue(strB[endZeroMarkerB]) : 0);
					
					// If we have already reached the end of the number series, continue on
					if (isDigitAStart && (char)(strA[endZeroMarkerA] - strAValue) != nextCharA) isDigitAStart = false;
					if (isDigitBStart && (char)(strB[endZeroMarkerB] - strBValue) != nextCharB) isDigitBStart = false;
							
					if (isDigitAStart && isDigitBStart){
						if (strAValue != strBValue){
							if (diff == 0){// I don't want to make a decision yet because maybe the next numbers will affect the result
								diff = (strAValue < strBValue ? -1 : 1);
							}
						}
						endZeroMarkerA += 1;
						endZeroMarkerB += 1;
					}
				}
				while ( isDigitAStart && isDigitBStart );

				if ( isDigitAStart != isDigitBStart ) {
					return ( isDigitAStart ? 1 : -1 );
				}
		
				if ( diff != 0 ) {
					return diff;
				}
				// I have reached a non-number char.  If there was a difference in the length of the number series, we know which is greater.
				var lengthA = endZeroMarkerA - ii;
				var lengthB = endZeroMarkerB - jj;

				if ( lengthA != lengthB ) return ( lengthA > lengthB ? -1 : 1 );
				if ( nextCharA != nextCharB && resultDepth < 2 ) {
					result = compareInfo.Compare( strA, ii, 1, strB, jj, 1, opts );
					resultDepth = 2;
				}
				ii = endZeroMarkerA;
				jj = endZeroMarkerB;
				continue;
			}
			if ( ii < strA.Length || jj < strB.Length ) return ( ii >= strA.Length ? -1 : 1 );
			if ( result != 0 ) return result;
			return 0;
		}
	}
}
