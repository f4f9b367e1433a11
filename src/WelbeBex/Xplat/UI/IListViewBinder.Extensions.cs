/*
 * Gives IListViewBinder optional methods. Each extension looks up a method with the same name and
 * parameter types on the binder's runtime type by reflection, public or not, and calls it if one
 * is found. When the binder defines no such method, a fixed fallback is returned: one section,
 * header height 0, row height 49, or no header; the void methods then do nothing. Methods that are
 * found are cached per binder type and name in one static dictionary.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace WelbeBex.Xplat.UI
{
	public static class IListViewBinder_Extensions
	{
		static readonly Dictionary<(Type, string), MethodInfo> methodCache = new Dictionary<(Type, string), MethodInfo> ();

		public static int GetSectionCount (this IListViewBinder binder)
		{
			return InvokeReturningMethod (binder, nameof(GetSectionCount), 1);
		}

		public static int GetSectionHeaderHeight (this IListViewBinder binder, int section)
		{
			return InvokeReturningMethod (binder, nameof(GetSectionHeaderHeight), 0, new Type[] { typeof(int) }, new object[] { section });
		}

		public static IListViewSectionHeader CreateSectionHeader (this IListViewBinder binder, Type sectionHeaderType)
		{
			return InvokeReturningMethod<IListViewSectionHeader> (binder, nameof(CreateSectionHeader), null, new Type[] { typeof(Type) }, new object[] { sectionHeaderType });
		}

		public static void BindSectionHeader (this IListViewBinder binder, int section, IListViewSectionHeader sectionHeader)
		{
			InvokeVoidMethod (binder, nameof(BindSectionHeader), new Type[] { typeof(int), typeof(IListViewSectionHeader) }, new object[] { section, sectionHeader });
		}

		public static int GetRowHeight (this IListViewBinder binder, RowPath rowPath)
		{
			return InvokeReturningMethod (binder, nameof(GetRowHeight), 49, new Type[] { typeof(RowPath) }, new object[] { rowPath });
		}

		public static void OnRowActioned(this IListViewBinder binder, RowPath rowPath)
		{
			InvokeVoidMethod (binder, nameof(OnRowActioned), new Type[] { typeof(RowPath) }, new object[] { rowPath });
		}

		static void InvokeVoidMethod (this IListViewBinder binder, string name, Type[] parameterTypes = null, params object[] parameters)
		{
			// Passes null as the fallback and discards the result.
			InvokeReturningMethod<object> (binder, name, null, parameterTypes, parameters);
		}

		static TReturn InvokeReturningMethod<TReturn> (this IListViewBinder binder, string name, TReturn notImplementedValue = default(TReturn),
		                                               Type[] parameterTypes = null, params object[] parameters)
		{
			// The counts must match: one parameter type with a null parameters array compares 1
			// against 0 and throws.
			if ((parameterTypes?.Length ?? 0) != (parameters?.Length ?? 0))
				throw new ArgumentException ("parameterTypes length must match parameters length");

			// Cache key is the binder's type with the method name. Lookups that find nothing are
			// not cached, so they repeat each call.
			var key = (binder.GetType (), name);
			MethodInfo method;
			if (!methodCache.TryGetValue (key, out method))
			{
				// Parameter types must match exactly, and a null types array looks for a
				// parameterless method.
				method = binder.GetType().GetMethod (name, 
				                                     BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, 
				                                     null, 
				                                     parameterTypes ?? new Type[0],
				                                     null);
		
				if (method != null)
					methodCache [key] = method;
				else
					return notImplementedValue;
			}

			try
			{
				// The result is cast to TReturn, so GetRowHeight needs the binder's method to
				// return int.
				return (TReturn)method.Invoke (binder, parameters);
			}
			catch (TargetInvocationException ex)
			{
				Console.WriteLine (ex.InnerException ?? ex);
				// Rethrows the binder's own exception with its original stack trace instead of the
				// reflection wrapper. The throw below is never reached, but it gives the compiler
				// a statement that ends the catch.
				ExceptionDispatchInfo.Capture (ex.InnerException ?? ex).Throw ();
				throw;
			}
		}
	}
}
