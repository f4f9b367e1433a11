/*
 * Wraps a native Superpowered-based player library behind IAudioPlayer through P/Invoke. LoadAudio
 * creates one native instance per track and keeps its pointer in handle; the members that talk to
 * the native side read handle, and most of them return a neutral value or do nothing while it is
 * IntPtr.Zero. Each native call goes through InteropHelper, which hands the native side a
 * StringBuilder for an error message and throws when it comes back non-empty. The native engine
 * reports events through a delegate held for the player's lifetime, and OnCallback turns them into
 * TrackCompleted and PlaybackFailed.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace tordaVel.Audio
{
	public class SuperpoweredPlayer : IAudioPlayer, IDisposable
	{
		/// <summary>
		/// Pointer to the current native instance; IntPtr.Zero means nothing is loaded or the
		/// player has been disposed.
		/// </summary>
		private IntPtr handle;
		/// <summary>
		/// Makes Dispose(bool) run its destroy step at most once, whether it is reached first
		/// through Dispose() or through the finalizer.
		/// </summary>
		private bool disposed;

		/// <summary>
		/// Kept in a field so the delegate lives as long as the player; the native side only holds
		/// the raw function pointer, and a delegate held only by a local could be garbage collected
		/// while native code still calls it.
		/// </summary>
		private SuperpoweredPlayerCallbackHandler callback;

		public SuperpoweredPlayer()
		{
			// Created once, so every native instance LoadAudio creates receives the same function
			// pointer.
			callback = new SuperpoweredPlayerCallbackHandler(OnCallback);
		}

		/// <summary>
		/// The finalizer passes false; the native instance is destroyed on that path too, so a
		/// dropped player doesn't leave it calling back into a collected delegate.
		/// </summary>
		~SuperpoweredPlayer()
		{
			Dispose(false);
		}

		private void SetLoggingEnabled(bool loggingEnabled)
		{
			// Routed through InteropHelper so any error text the native side writes becomes an
			// exception.
			InteropHelper.Call(exceptionMessageRef => {
				SuperpoweredPlayer_setLoggingEnabled(exceptionMessageRef, handle, loggingEnabled);
			});
		}

		/// <summary>
		/// Translates CompressorSetting into the int the native get and set compressor calls take;
		/// the enum's own ordinals are not used, for example Threshold is 0 in the enum but is sent
		/// as 6. Values outside the five named members are sent as -1.
		/// </summary>
		private int GetNativeCompressorSetting(CompressorSetting setting)
		{
			switch (setting)
			{
				case CompressorSetting.Threshold:
					return 6;
				case CompressorSetting.Ratio:
					return 5;
				case CompressorSetting.Attack:
					return 3;
				case CompressorSetting.Release:
					return 4;
				case CompressorSetting.OutputGain:
					return 1;
				default:
					return -1;
			}
		}

#region IAudioPlayer implementation

		/// <summary>
		/// Each call creates a new native instance and overwrites the handle. The earlier instance
		/// is destroyed first.
		/// </summary>
		public void LoadAudio(string audioURL)
		{
			using (var logGroup = new Log.Group("SuperpoweredPlayer.LoadAudio()", 50))
			{
				// Fixed sample rate and buffer size passed to every native instance this method
				// creates.
				uint sampleRate = 44100;
				uint bufferSize = 512;

				// The old instance is destroyed before the new one is created, so at most one
				// native instance belongs to this player at a time.
				if (handle != IntPtr.Zero)
				{
					InteropHelper.Call(exceptionMessageRef => SuperpoweredPlayer_destroy(exceptionMessageRef, handle));
					handle = IntPtr.Zero;
				}

				// If the native side writes an error message, InteropHelper throws before this
				// assignment completes, so handle stays IntPtr.Zero and the other members behave
				// as if nothing is loaded.
				handle = InteropHelper.Call(exceptionMessageRef =>
				{
					try
					{
						return SuperpoweredPlayer_create(exceptionMessageRef, sampleRate, bufferSize, Marshal.GetFunctionPointerForDelegate(callback), audioURL);
					}
					catch (Exception ex)
					{
						logGroup.Error("Error creating native SuperpoweredPLayer instance. Check exception.", ex);
						throw ex;
					}
				});
			}
		}

		/// <summary>
		/// Explicit interface implementation, so it is reachable only through an IAudioPlayer
		/// reference; this is why OnCallback casts before calling Pause.
		/// </summary>
		bool IAudioPlayer.IsPlaying
		{
			get => InteropHelper.Call(exceptionMessageRef => (handle != IntPtr.Zero) ? SuperpoweredPlayer_isPlaying(exceptionMessageRef, handle) : false);
		}

		TimeSpan IAudioPlayer.Position
		{
			// The native side reports seconds as a double; 12.5 becomes a TimeSpan of 12.5
			// seconds. Without an instance the result is TimeSpan.Zero rather than an exception.
			get => InteropHelper.Call(exceptionMessageRef => (handle != IntPtr.Zero) ? TimeSpan.FromSeconds(SuperpoweredPlayer_getPosition(exceptionMessageRef, handle)) : TimeSpan.Zero);
			// Seeking with nothing loaded is silently ignored.
			set => InteropHelper.Call(exceptionMessageRef => {
				if (handle == IntPtr.Zero) {
					return;
				}

				SuperpoweredPlayer_setPosition(exceptionMessageRef, handle, value.TotalSeconds);
			});
		}

		TimeSpan IAudioPlayer.Duration
		{
			get => InteropHelper.Call(exceptionMessageRef => (handle != IntPtr.Zero) ? TimeSpan.FromSeconds(SuperpoweredPlayer_getDuration(exceptionMessageRef, handle)) : TimeSpan.Zero);
		}

		float IAudioPlayer.Volume
		{
			get => InteropHelper.Call(exceptionMessageRef => (handle != IntPtr.Zero) ? SuperpoweredPlayer_getVolume(exceptionMessageRef, handle) : 0.0f);
		}

		bool IAudioPlayer.IsFadingOut
		{
			get => InteropHelper.Call(exceptionMessageRef => (handle != IntPtr.Zero) ? SuperpoweredPlayer_isFadingOut(exceptionMessageRef, handle) : false);
		}

		bool IAudioPlayer.CompressorEnabled
		{
			get => InteropHelper.Call(exceptionMessageRef => (handle != IntPtr.Zero) ? SuperpoweredPlayer_isCompressorEnabled(exceptionMessageRef, handle) : false);
			set => InteropHelper.Call(exceptionMessageRef => {
				if (handle == IntPtr.Zero) {
					return;
				}

				SuperpoweredPlayer_setCompressorEnabled(exceptionMessageRef, handle, value);
			});
		}

		public event EventHandler TrackCompleted;
		public event EventHandler<ErrorEventArgs> PlaybackFailed;

		void IAudioPlayer.Play()
		{
			InteropHelper.Call(exceptionMessageRef =>
			{
				using (var logGroup = new Log.Group("SuperpoweredPlayer.Play()", 10))
				{
					// With nothing loaded, Play only logs a warning and returns; callers get no
					// exception.
					if (handle == IntPtr.Zero) {
						logGroup.Warning("No native player instance pointer.");
						return;
					}

					try
					{
						SuperpoweredPlayer_play(exceptionMessageRef, handle);
					}
					catch (Exception ex)
					{
						logGroup.Error("Native error from SuperpoweredPlayer_play(). Check exception.", ex);
						throw ex;
					}
				}
			});
		}

		void IAudioPlayer.Pause()
		{
			InteropHelper.Call(exceptionMessageRef =>
			{
				using (var logGroup = new Log.Group("SuperpoweredPlayer.Pause()", 10))
				{
					// Same behaviour as Play: no instance means a logged warning and no exception.
					if (handle == IntPtr.Zero) {
						logGroup.Warning("No native player instance pointer.");
						return;
					}

					try
					{
						SuperpoweredPlayer_pause(exceptionMessageRef, handle);
					}
					catch (Exception ex)
					{
						logGroup.Error("Native error from SuperpoweredPlayer_pause(). Check exception.", ex);
						throw ex;
					}
				}
			});
		}

		void IAudioPlayer.ApplyVolumeRamps(float defaultVolume, TimeSpan fadeInDuration, TimeSpan fadeOutDuration, TimeSpan estimatedAudioDuration)
		{
			InteropHelper.Call(exceptionMessageRef => {
				// Durations cross to native code as total seconds, so a fade-in of 2.5 seconds
				// arrives as 2.5.
				SuperpoweredPlayer_applyVolumeRamps(exceptionMessageRef, handle, defaultVolume, fadeInDuration.TotalSeconds, fadeOutDuration.TotalSeconds, estimatedAudioDuration.TotalSeconds);
			});
		}

		/// <summary>
		/// Constant ranges that need no native instance. Threshold is listed as (0, -40), so its
		/// first item is larger than its second.
		/// </summary>
		Tuple<float, float> IAudioPlayer.GetCompressorSettingValueRange(CompressorSetting setting)
		{
			switch (setting)
			{
				case CompressorSetting.Threshold:
					return new Tuple<float, float>(0.0f, -40.0f);
				case CompressorSetting.Ratio:
					return new Tuple<float, float>(1.5f, 10.0f);
				case CompressorSetting.Attack:
					return new Tuple<float, float>(0.0001f, 0.03f);
				case CompressorSetting.Release:
					return new Tuple<float, float>(0.1f, 1.6f);
				case CompressorSetting.OutputGain:
					return new Tuple<float, float>(-24.0f, 24.0f);
			}

			// Reached only for values outside the five named members, for example an int cast to
			// CompressorSetting.
			throw new InvalidOperationException($"{nameof(CompressorSetting)} value {(int)setting} not supported.");
		}

		/// <summary>
		/// Constant defaults, independent of any loaded instance; each lies within the pair that
		/// GetCompressorSettingValueRange gives for the same setting.
		/// </summary>
		float IAudioPlayer.GetCompressorSettingDefaultValue(CompressorSetting setting)
		{
			switch (setting)
			{
				case CompressorSetting.Threshold:
					return 0.0f;
				case CompressorSetting.Ratio:
					return 3.0f;
				case CompressorSetting.Attack:
					return 0.003f;
				case CompressorSetting.Release:
					return 0.3f;
				case CompressorSetting.OutputGain:
					return 0.0f;
			}

			throw new InvalidOperationException($"{nameof(CompressorSetting)} value {(int)setting} not supported.");
		}

		float IAudioPlayer.GetCompressorSettingValue(CompressorSetting setting)
		{
			// With nothing loaded this returns 0, which cannot be told apart from a real value of
			// 0 such as the Threshold default.
			return InteropHelper.Call(exceptionMessageRef => (handle != IntPtr.Zero) ? SuperpoweredPlayer_getCompressorSettingValue(exceptionMessageRef, handle, GetNativeCompressorSetting(setting)) : 0.0f);
		}

		void IAudioPlayer.ApplyCompressorSettingValue(CompressorSetting setting, float value)
		{
			InteropHelper.Call(exceptionMessageRef => {
				if (handle == IntPtr.Zero) {
					return;
				}

				SuperpoweredPlayer_setCompressorSettingValue(exceptionMessageRef, handle, GetNativeCompressorSetting(setting), value);
			});
		}

#endregion

		/// <summary>
		/// Cdecl with this exact parameter list, matching how the native side calls the pointer
		/// passed to SuperpoweredPlayer_create.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		private delegate void SuperpoweredPlayerCallbackHandler(IntPtr playerHandle, EventType eventType, double position, double duration);

		/// <summary>
		/// This runs on whatever thread the native engine calls back on, so TrackCompleted and
		/// PlaybackFailed handlers must not assume the UI thread. Only EndOfFile and LoadError are
		/// acted on; all other event types are ignored.
		/// </summary>
		private void OnCallback(IntPtr playerHandle, EventType playerEvent, double position, double duration)
		{
			var player = this;

			switch (playerEvent)
			{
				case EventType.EndOfFile:
					((IAudioPlayer)player).Pause();
					player.OnTrackCompleted();
					break;
				case EventType.LoadError:
					// Built from null, so handlers get no error details from the event arguments.
					player.PlaybackFailed?.Invoke(player, new ErrorEventArgs(null));
					break;
			}
		}

		private void OnTrackCompleted()
		{
			// Passes null instead of EventArgs.Empty, so handlers must not dereference their event
			// argument.
			TrackCompleted?.Invoke(this, null);
		}

		/// <summary>
		/// The disposing flag is not consulted; both paths destroy the native instance and clear
		/// handle.
		/// </summary>
		private void Dispose(bool disposing)
		{
			if (!disposed)
			{
				if (handle != IntPtr.Zero)
				{
					InteropHelper.Call(exceptionMessageRef => SuperpoweredPlayer_destroy(exceptionMessageRef, handle));
					handle = IntPtr.Zero;
				}

				disposed = true;
			}
		}

		public virtual void Dispose()
		{
			Dispose(true);
			// After an explicit Dispose the finalizer has nothing left to do, so it is suppressed.
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// Declared inside the player, this type is what every unqualified Exception in this class
		/// refers to, including the catch clauses and the throw in InteropHelper; its message is
		/// the text the native side wrote.
		/// </summary>
		private class Exception : System.Exception
		{
			internal Exception(string message) : base(message)
			{

			}
		}

		/// <summary>
		/// Implements the error protocol every native call here follows: the first argument is a
		/// StringBuilder the native side fills with a message on failure.
		/// </summary>
		private static class InteropHelper
		{
			internal static TReturn Call<TReturn>(Func<StringBuilder, TReturn> action)
			{
				var exceptionMessage = new StringBuilder();
				// A StringBuilder is marshalled as a buffer of its capacity, so this gives the
				// native side at least 1024 characters to write into instead of the small default
				// capacity.
				exceptionMessage.EnsureCapacity(1024);

				var result = action(exceptionMessage);

				// Checked only after the action returns, so any value the call produced is
				// discarded when an error message is present.
				if (exceptionMessage.Length > 0) {
					throw new Exception(exceptionMessage.ToString());
				}

				return result;
			}

			internal static void Call(Action<StringBuilder> action)
			{
				var exceptionMessage = new StringBuilder();
				exceptionMessage.EnsureCapacity(1024);

				action(exceptionMessage);

				if (exceptionMessage.Length > 0) {
					throw new Exception(exceptionMessage.ToString());
				}
			}
		}

		/// <summary>
		/// Event codes arrive from native code as plain integers, so member order decides which
		/// code each name stands for; reordering changes what OnCallback acts on.
		/// </summary>
		private enum EventType
		{
			LoadSuccess,
			LoadError,
			EndOfFile,
			PlaybackStateChanged,
			PlaybackHeadChanged
		}

		/// <summary>
		/// Name the platform loader resolves to the native library on the first call of any import
		/// below.
		/// </summary>
		private const string libSuperpoweredPlayer = "SuperpoweredPlayer";

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern IntPtr SuperpoweredPlayer_create(StringBuilder exceptionMessageRef, uint sampleRate, uint bufferSize, IntPtr callback, string mediaURL);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SuperpoweredPlayer_destroy(StringBuilder exceptionMessageRef, IntPtr player);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SuperpoweredPlayer_setLoggingEnabled(StringBuilder exceptionMessageRef, IntPtr player, bool loggingEnabled);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SuperpoweredPlayer_play(StringBuilder exceptionMessageRef, IntPtr player);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SuperpoweredPlayer_pause(StringBuilder exceptionMessageRef, IntPtr player);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool SuperpoweredPlayer_isPlaying(StringBuilder exceptionMessageRef, IntPtr player);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern double SuperpoweredPlayer_getPosition(StringBuilder exceptionMessageRef, IntPtr player);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SuperpoweredPlayer_setPosition(StringBuilder exceptionMessageRef, IntPtr player, double position);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern double SuperpoweredPlayer_getDuration(StringBuilder exceptionMessageRef, IntPtr player);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern float SuperpoweredPlayer_getVolume(StringBuilder exceptionMessageRef, IntPtr player);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SuperpoweredPlayer_applyVolumeRamps(StringBuilder exceptionMessageRef, IntPtr player, float defaultVolume, double fadeInDuration, double fadeOutDuration, double estimatedAudioDuration);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool SuperpoweredPlayer_isFadingOut(StringBuilder exceptionMessageRef, IntPtr player);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SuperpoweredPlayer_setCompressorEnabled(StringBuilder exceptionMessageRef, IntPtr player, bool compressorEnabled);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern bool SuperpoweredPlayer_isCompressorEnabled(StringBuilder exceptionMessageRef, IntPtr player);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern float SuperpoweredPlayer_getCompressorSettingValue(StringBuilder exceptionMessageRef, IntPtr player, int setting);

		[DllImport(libSuperpoweredPlayer, CallingConvention = CallingConvention.Cdecl)]
		private static extern void SuperpoweredPlayer_setCompressorSettingValue(StringBuilder exceptionMessageRef, IntPtr player, int setting, float value);
	}
}
