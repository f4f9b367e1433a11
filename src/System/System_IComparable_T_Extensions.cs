/*
 * Keeps a comparable value within a range, returning the nearer bound when the value falls outside
 * it.
 */
namespace System {

	public static class System_IComparable_T_Extensions {
		
		public static T Clamp<T> ( this T value, T minimumValue, T maximumValue ) where T : IComparable<T> {
			// Reversed bounds are swapped first, so Clamp(20, 10, 1) returns 10 and Clamp(5, 10,
			// 1) returns 5.
			if ( minimumValue.CompareTo(maximumValue) > 0 ) {
				var comply = minimumValue;
				minimumValue = maximumValue;
				maximumValue = comply;
			}
			if ( value.CompareTo(minimumValue) < 0 ) {
				return minimumValue;
			} else if ( value.CompareTo(maximumValue) > 0 ) {
				return maximumValue;
			}
			return value;
		}

	}

}
