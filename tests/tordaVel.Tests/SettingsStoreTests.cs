/*
 * Exercises `WindowsSettingsStore`. Values written through one instance are read by a new
 * instance, so they are kept outside any single object. `Clear` removes plain values but keeps
 * secure ones, and a null secure value deletes it. A second test reads one switch from three
 * threads at once and counts any read that is not true or that throws.
 */
using System;
using System.Threading;
using WelbeBex.Xplat.Windows;
using Xunit;

namespace tordaVel.Tests
{
	public class SettingsStoreTests
	{
		[Fact]
		public void PlainAndSecureValuesSurviveANewStoreAndClearKeepsSecrets()
		{
			// The values outlive the store objects, so each run uses a fresh key prefix to avoid
			// colliding with what earlier runs or other tests left behind.
			var key = "Test-" + Guid.NewGuid().ToString("N");
			var store = new WindowsSettingsStore();
			store.SetString(key + "s", "plain");
			store.SetInt(key + "i", 42);
			store.SetBool(key + "b", true);
			store.SetStringArray(key + "a", new[] { "one", "two" });
			store.SetDouble(key + "d", -0.1276);
			store.SetLong(key + "l", 12345678901L);
			store.SetSecureString(key + "p", "secret");

			var reopened = new WindowsSettingsStore();
			Assert.Equal("plain", reopened.GetString(key + "s"));
			Assert.Equal(42, reopened.GetInt(key + "i"));
			Assert.True(reopened.GetBool(key + "b"));
			Assert.Equal(new[] { "one", "two" }, reopened.GetStringArray(key + "a"));
			Assert.Equal(-0.1276, reopened.GetDouble(key + "d"));
			Assert.Equal(12345678901L, reopened.GetLong(key + "l"));
			Assert.Equal("secret", reopened.GetSecureString(key + "p"));
			// A key that was never written reads as null, not false.
			Assert.Null(reopened.GetBool(key + "missing"));

			reopened.Clear();
			Assert.Null(reopened.GetString(key + "s"));
			Assert.Equal("secret", reopened.GetSecureString(key + "p"));

			reopened.SetSecureString(key + "p", null);
			Assert.Null(new WindowsSettingsStore().GetSecureString(key + "p"));
		}

		[Fact]
		public void ASwitchReadFromSeveralThreadsAtOnceIsAlwaysThere()
		{
			var key = "Test-" + Guid.NewGuid().ToString("N");
			var store = new WindowsSettingsStore();
			store.SetBool(key, true, true);

			var misses = 0;
			var threads = new Thread[3];
			for (var i = 0; i < threads.Length; i++)
			{
				threads[i] = new Thread(() =>
				{
					for (var n = 0; n < 1000; n++)
					{
						try
						{
							if (store.GetBool(key) != true)
								Interlocked.Increment(ref misses);
						}
						catch (NullReferenceException)
						{
							Interlocked.Increment(ref misses);
						}
					}
				});
				threads[i].Start();
			}
			foreach (var thread in threads)
				thread.Join();

			// Three threads each read 1000 times, so all 3000 reads must return true.
			Assert.Equal(0, misses);
		}
	}
}
