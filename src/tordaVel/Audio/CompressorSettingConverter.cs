using System;

namespace tordaVel.Audio
{
	public static class CompressorSettingConverter
	{
		// Converts from the native audio player representation of the volume compressor settings (returns a valued up to 1).
		public static float NativeToApp(float nativeValue, Tuple<float, float> nativeRange)
		{
			return NativeToApp(nativeValue, (nativeRange.Item1, nativeRange.Item2));
		}

		/// <summary>
		/// Maps a native value linearly to 0 to 1 relative to min. With the Ratio range 1.5 to 10,
		/// a native 3.0 becomes 1.5 / 8.5, about 0.176.
		/// </summary>
		public static float NativeToApp(float nativeValue, (float min, float max) nativeRange)
		{
			nativeValue = nativeValue.Clamp(nativeRange.min, nativeRange.max);
			return ((nativeValue - nativeRange.min) / (nativeRange.max - nativeRange.min)).Clamp(0, 1);
		}

		// Converts from 0 - 1 to native audio player compressor settings values.
		public static float AppToNative(float appValue, Tuple<float, float> nativeRange)
		{
			return AppToNative(appValue, (nativeRange.Item1, nativeRange.Item2));
		}

		/// <summary>
		/// This is the inverse of NativeToApp. With Ratio, app value 0.5 becomes 0.5 × 8.5 + 1.5,
		/// which is 5.75.
		/// </summary>
		public static float AppToNative(float appValue, (float min, float max) nativeRange)
		{
			appValue = appValue.Clamp(0, 1);
			return (appValue * (nativeRange.max - nativeRange.min) + nativeRange.min).Clamp(nativeRange.min, nativeRange.max);
		}
	}
}
