/*
 * Adds Map, Filter and Reduce names that forward directly to LINQ's Select, Where and Aggregate,
 * plus a lazy random shuffle.
 */
using System.Linq;
using System.Collections.Generic;


namespace System {

	public static class System_IEnumerable_T_Extensions {

		public static IEnumerable<TResult > Map <TSource, TResult> ( this IEnumerable<TSource> source, Func<TSource, TResult> selector ) {
			return Enumerable.Select(source, selector);
		}

		public static IEnumerable<TSource> Filter <TSource> ( this IEnumerable<TSource> source, Func<TSource, bool> predicate ) {
			return Enumerable.Where(source, predicate);
		}

		public static TResult Reduce <TSource, TResult> ( this IEnumerable<TSource> source, TResult seed, Func<TResult, TSource, TResult> func ) {
			return Enumerable.Aggregate(source, seed, func); 
		}
		
		public static IEnumerable<T> Shuffled <T> ( this IEnumerable<T> items ) {
			// Because this is an iterator, the copy to a list happens only when enumeration
			// starts.
			var list = items.ToList();
			var indexes = Enumerable.Range(0, list.Count).ToArray();
			var generator = new Random();
			
			for ( var i = 0; i < list.Count; i += 1 ) {
				// The position is picked from the unused slots i to Count-1, and slot i's index
				// then moves into the picked slot, so each element is yielded exactly once.
				var position = generator.Next(i, list.Count);
				yield return list[ indexes[ position ] ];
				indexes[ position ] = indexes[ i ];
			}
		}

	}

}
