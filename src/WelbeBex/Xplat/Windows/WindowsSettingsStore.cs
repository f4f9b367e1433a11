/*
 * Stores settings as named values in one registry key under HKEY_CURRENT_USER. The key is opened
 * afresh for each operation, created if absent, and disposed straight after, and every access runs
 * under one static lock. Strings and string arrays use their own registry kinds, bools and ints
 * are DWords, longs are QWords, and floats and doubles are stored as round-trip strings. Passing
 * null to a setter removes the value. Secure strings are encrypted with DPAPI for the current user
 * and kept in the same key under a prefixed name, which is how Clear and ClearSecureStrings tell
 * the two kinds apart.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Win32;

namespace WelbeBex.Xplat.Windows
{
	public class WindowsSettingsStore : ISettingsStore
	{
		/// <summary>
		/// Prepended to the value name of each secure string. A plain key that begins with it is
		/// skipped by Clear and deleted by ClearSecureStrings.
		/// </summary>
		private const string SecurePrefix = "~!~!~!~";

		/// <summary>
		/// Serialises every key access: under Mono, disposing one handle marks the key deleted for
		/// the other open handles, so reads on two threads at once could get null.
		/// </summary>
		static readonly object registryLock = new object ();

		#region GET/SET

		public string GetString(string key, string defaultValue = null)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			string result = null;

			lock (registryLock)
			using (var hkey = GetRegistryKey ())
				result = (string)hkey.GetValue (key, defaultValue);

			return result ?? defaultValue;
		}

		public void SetString(string key, string value, bool synchronously = false)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			// A null value deletes the stored value instead of writing an empty one, so a later
			// GetString returns the caller's default.
			if (value == null) {
				Remove (key, synchronously);
				return;
			}

			lock (registryLock)
			using (var hkey = GetRegistryKey ()) {
				hkey.SetValue (key, value, RegistryValueKind.String);
				WriteToStore (hkey, synchronously);
			}
		}
		
		public string GetSecureString(string key, string defaultValue = null)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			string result = null;

			lock (registryLock)
			using (var hkey = GetRegistryKey ()) {
				// Reads the encrypted bytes under the prefixed name. A missing value or an empty
				// array leaves result null, so defaultValue is returned.
				var data = (byte[])hkey.GetValue (SecurePrefix + key, null);
				if (data != null && data.Length > 0) {
					// DPAPI with CurrentUser scope means only the same Windows user account can
					// decrypt the bytes, which are UTF-8 text as SetSecureString wrote them.
					result = Encoding.UTF8.GetString (ProtectedData.Unprotect (data, null, DataProtectionScope.CurrentUser));
				}
			}

			return result ?? defaultValue;
		}

		public void SetSecureString(string key, string value)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			// Deleting first means a null value leaves nothing stored, and a non-null one replaces
			// any earlier ciphertext.
			RemoveSecureString (key);

			if (value != null) {
				lock (registryLock)
				using (var hkey = GetRegistryKey ()) {
					var data = ProtectedData.Protect (Encoding.UTF8.GetBytes (value), null, DataProtectionScope.CurrentUser);
					hkey.SetValue (SecurePrefix + key, data, RegistryValueKind.Binary);
					// Secure writes always flush with synchronously set to true.
					WriteToStore (hkey, true);
				}
			}
		}

		public bool? GetBool(string key, bool? defaultValue = null)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			bool? result = null;

			// Contains runs first under its own lock, so a missing key returns defaultValue
			// without reading.
			if (Contains (key)) {
				// Reads the DWord written by SetBool. Only 1 reads as true, so a stored 0 or 7
				// gives false.
				lock (registryLock)
				using (var hkey = GetRegistryKey ())
					result = ((int)hkey.GetValue (key, (defaultValue == true) ? 1 : 0)) == 1;
			}

			return result ?? defaultValue;
		}

		public void SetBool(string key, bool? value, bool synchronously = false)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			if (value == null) {
				Remove (key, synchronously);
				return;
			}

			lock (registryLock)
			using (var hkey = GetRegistryKey ()) {
				// Stored as DWord 1 or 0, the form GetBool expects.
				hkey.SetValue (key, value.Value ? 1 : 0, RegistryValueKind.DWord);
				WriteToStore (hkey, synchronously);
			}
		}

		public int? GetInt(string key, int? defaultValue = null)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			int? result = null;

			if (Contains (key)) {
				// The cast unboxes the registry value as int, matching the DWord that SetInt
				// writes.
				lock (registryLock)
				using (var hkey = GetRegistryKey ())
					result = (int)hkey.GetValue (key, defaultValue);
			}

			return result ?? defaultValue;
		}

		public void SetInt(string key, int? value, bool synchronously = false)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			if (value == null) {
				Remove (key, synchronously);
				return;
			}

			lock (registryLock)
			using (var hkey = GetRegistryKey ()) {
				hkey.SetValue (key, value, RegistryValueKind.DWord);
				WriteToStore (hkey, synchronously);
			}
		}

		public long? GetLong(string key, long? defaultValue = null)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			long? result = null;

			if (Contains (key)) {
				// The cast unboxes as long, matching the QWord that SetLong writes.
				lock (registryLock)
				using (var hkey = GetRegistryKey ())
					result = (long)hkey.GetValue (key, defaultValue);
			}

			return result ?? defaultValue;
		}

		public void SetLong(string key, long? value, bool synchronously = false)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			if (value == null) {
				Remove (key, synchronously);
				return;
			}

			lock (registryLock)
			using (var hkey = GetRegistryKey ()) {
				hkey.SetValue (key, value, RegistryValueKind.QWord);
				WriteToStore (hkey, synchronously);
			}
		}

		public float? GetFloat(string key, float? defaultValue = null)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			float? result = null;

			if (Contains (key)) {
				lock (registryLock)
				using (var hkey = GetRegistryKey()) {
					// Reads the string SetFloat wrote. Text that float.TryParse rejects leaves
					// result null, so defaultValue is returned.
					var resultStr = (string)hkey.GetValue (key, "");
					float floatValue;
					if (float.TryParse (resultStr, out floatValue)) {
						result = floatValue;
					}
				}
			}

			return result ?? defaultValue;
		}

		public void SetFloat(string key, float? value, bool synchronously = false)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			if (value == null) {
				Remove (key, synchronously);
				return;
			}

			lock (registryLock)
			using (var hkey = GetRegistryKey ()) {
				// The R format gives enough digits to parse back to the same float; for example
				// 0.1f is stored as "0.1". It uses the current culture, as TryParse does when
				// reading.
				hkey.SetValue (key, value.Value.ToString ("R"), RegistryValueKind.String);
				WriteToStore (hkey, synchronously);
			}
		}

		public double? GetDouble(string key, double? defaultValue = null)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			double? result = null;

			if (Contains (key)) {
				lock (registryLock)
				using (var hkey = GetRegistryKey()) {
					// Same scheme as GetFloat: unparsable text falls back to defaultValue.
					var resultStr = (string)hkey.GetValue (key, "");
					double doubleValue;
					if (double.TryParse (resultStr, out doubleValue)) {
						result = doubleValue;
					}
				}
			}

			return result ?? defaultValue;
		}

		public void SetDouble(string key, double? value, bool synchronously = false)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			if (value == null) {
				Remove (key, synchronously);
				return;
			}

			lock (registryLock)
			using (var hkey = GetRegistryKey ()) {
				// Round-trip format, so GetDouble parses back the same double under the same
				// culture.
				hkey.SetValue (key, value.Value.ToString ("R"), RegistryValueKind.String);
				WriteToStore (hkey, synchronously);
			}
		}

		public string[] GetStringArray(string key, string[] defaultValue = null)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			var result = new List<string> ();

			lock (registryLock)
			using (var hkey = GetRegistryKey ())
				result = new List<String>((string[])(hkey.GetValue (key, defaultValue) ?? new string[0]));

			// An empty stored array is treated like a missing one: a zero-length MultiString
			// returns defaultValue, not an empty array.
			return (result.Count > 0) ? result.ToArray () : defaultValue;
		}

		public void SetStringArray(string key, string[] value, bool synchronously = false)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			if (value == null) {
				Remove (key, synchronously);
				return;
			}

			lock (registryLock)
			using (var hkey = GetRegistryKey ()) {
				hkey.SetValue (key, value, RegistryValueKind.MultiString);
				WriteToStore (hkey, synchronously);
			}
		}

		#endregion

		public bool Contains(string key)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			lock (registryLock)
			using (var hkey = GetRegistryKey ()) {
				// Checks only the plain name, so a secure string stored under key is not found
				// here.
				return hkey.GetValue (key) != null;
			}
		}

		public void Remove(string key, bool synchronously = false)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));
			
			lock (registryLock)
			using (var hkey = GetRegistryKey ()) {
				// throwOnMissingValue is false, so removing a key that was never set does nothing
				// and raises no error.
				hkey.DeleteValue (key, false);
				WriteToStore (hkey, synchronously);
			}
		}

		public void RemoveSecureString(string key)
		{
			if (key == null)
				throw new ArgumentNullException (nameof (key));

			// Goes through Remove, which takes the lock and flushes with synchronously false.
			Remove (SecurePrefix + key);
		}

		public void Clear(bool synchronously = false)
		{
			lock (registryLock)
			using (var hkey = GetRegistryKey()) {
				var subkeys = hkey.GetValueNames ();

				foreach (string subkey in subkeys) {
					// Secure strings survive Clear; ClearSecureStrings removes them.
					if (!subkey.StartsWith(SecurePrefix))
						hkey.DeleteValue (subkey, false);
				}
			}
		}

		public void ClearSecureStrings()
		{
			lock (registryLock)
			using (var hkey = GetRegistryKey()) {
				var subkeys = hkey.GetValueNames ();

				foreach (string subkey in subkeys) {
					if (subkey.StartsWith(SecurePrefix))
						hkey.DeleteValue (subkey, false);
				}
			}
		}

		RegistryKey GetRegistryKey ()
		{
			// Opens the fixed subkey for writing. Each call returns a new handle that the caller
			// must dispose, as the using blocks do.
			var key = Registry.CurrentUser.OpenSubKey (@"SOFTWARE\Bright Harbor Media\tordaVel", true);
			// The first use for a user creates the subkey.
			if (key == null)
				key = Registry.CurrentUser.CreateSubKey (@"SOFTWARE\Bright Harbor Media\tordaVel", true);

			return key;
		}

		static void WriteToStore (RegistryKey key, bool synchronously)
		{
			// Flushes the key's changes to the registry before the caller disposes the handle.
			key.Flush ();
		}
	}
}
