/*
 * Satisfies ISettingsStore on Apple platforms with members that all throw
 * PlatformNotSupportedException. Nothing is read, written, removed or cleared, and a default value
 * passed in is never returned.
 */
using System;

namespace WelbeBex.Xplat.Darwin
{
	public class DarwinSettingsStore : ISettingsStore
	{
		/// <summary>
		/// Throws before any argument is checked, so a null key gives
		/// PlatformNotSupportedException, not ArgumentNullException.
		/// </summary>
		public string GetString (string key, string defaultValue = null)
		{
			throw new PlatformNotSupportedException ();
		}

		public void SetString (string key, string value, bool synchronously = false)
		{
			throw new PlatformNotSupportedException ();
		}
		
		/// <summary>
		/// The secure pair throws too, so no secure value is stored or returned on this platform.
		/// </summary>
		public string GetSecureString (string key, string defaultValue = null)
		{
			throw new PlatformNotSupportedException ();
		}

		public void SetSecureString (string key, string value)
		{
			throw new PlatformNotSupportedException ();
		}

		public bool? GetBool (string key, bool? defaultValue = null)
		{
			throw new PlatformNotSupportedException ();
		}

		public void SetBool (string key, bool? value, bool synchronously = false)
		{
			throw new PlatformNotSupportedException ();
		}

		public int? GetInt (string key, int? defaultValue = null)
		{
			throw new PlatformNotSupportedException ();
		}

		public void SetInt (string key, int? value, bool synchronously = false)
		{
			throw new PlatformNotSupportedException ();
		}

		public long? GetLong (string key, long? defaultValue = null)
		{
			throw new PlatformNotSupportedException ();
		}

		public void SetLong (string key, long? value, bool synchronously = false)
		{
			throw new PlatformNotSupportedException ();
		}

		public float? GetFloat (string key, float? defaultValue = null)
		{
			throw new PlatformNotSupportedException ();
		}

		public void SetFloat (string key, float? value, bool synchronously = false)
		{
			throw new PlatformNotSupportedException ();
		}

		public double? GetDouble (string key, double? defaultValue = null)
		{
			throw new PlatformNotSupportedException ();
		}

		public void SetDouble (string key, double? value, bool synchronously = false)
		{
			throw new PlatformNotSupportedException ();
		}

		public string[] GetStringArray(string key, string[] defaultValue = null)
		{
			throw new PlatformNotSupportedException ();
		}

		public void SetStringArray(string key, string[] value, bool synchronously = false)
		{
			throw new PlatformNotSupportedException ();
		}

		/// <summary>
		/// Contains throws rather than returning false, so a caller that probes before reading
		/// still gets the exception here.
		/// </summary>
		public bool Contains (string key)
		{
			throw new PlatformNotSupportedException ();
		}

		public void Remove (string key, bool synchronously = false)
		{
			throw new PlatformNotSupportedException ();
		}

		public void RemoveSecureString (string key)
		{
			throw new PlatformNotSupportedException ();
		}

		/// <summary>
		/// Clear and ClearSecureStrings both throw, whatever synchronously holds.
		/// </summary>
		public void Clear (bool synchronously = false)
		{
			throw new PlatformNotSupportedException ();
		}

		public void ClearSecureStrings ()
		{
			throw new PlatformNotSupportedException ();
		}
	}
}
