/*
 * Builds a list of linear volume segments covering one track: an optional fade-in from silence, a
 * stable stretch at the default volume and an optional fade-out to silence. The track length is
 * the player's reported duration, or the estimate when that is not positive; Rebind swaps in a new
 * player duration and rebuilds the list. VolumeAtPosition and IsFadingOut scan the list in order
 * for the segments containing a position in seconds.
 */
using System;
using System.Collections.Generic;

namespace tordaVel.Audio
{
	public class VolumeRampManager
	{
		private readonly List<Ramp> ramps = new List<Ramp>();

		private float defaultVolume;
		private double fadeInDuration;
		private double fadeOutDuration;
		private double playerCalculatedTrackDuration;
		private double estimatedTrackDuration;

		public VolumeRampManager(float defaultVolume, double fadeInDuration, double fadeOutDuration, double playerCalculatedTrackDuration, double estimatedTrackDuration)
		{
			this.defaultVolume = defaultVolume;
			this.fadeInDuration = fadeInDuration;
			this.fadeOutDuration = fadeOutDuration;
			this.playerCalculatedTrackDuration = playerCalculatedTrackDuration;
			this.estimatedTrackDuration = estimatedTrackDuration;
			Bind();
		}

		/// <summary>
		/// Worked example: duration 200, fade-in 5, fade-out 10 gives fade-in 0 to 5, stable 5 to
		/// 190 (duration 185) and fade-out 190 to 200.
		/// </summary>
		private void Bind()
		{
			ramps.Clear();

			var duration = playerCalculatedTrackDuration;
			// A player duration of zero or less falls back to the estimate.
			if (duration <= 0) {
				duration = estimatedTrackDuration;
			}

			var hasFadeInDuration = fadeInDuration > 0;
			var hasFadeOutDuration = fadeOutDuration > 0;

			Ramp normalVolumeRamp = new Ramp { StartVolume = defaultVolume, EndVolume = defaultVolume, StartTime = 0, Duration = duration };
			Ramp fadeInRamp = Ramp.Empty;
			Ramp fadeOutRamp = Ramp.Empty;

			if (hasFadeInDuration) {
				fadeInRamp = new Ramp { StartVolume = 0.0f, EndVolume = defaultVolume, StartTime = 0, Duration = fadeInDuration };
				normalVolumeRamp.StartTime = fadeInDuration;
				// If the fades together exceed the track, the stable ramp's duration goes negative
				// and it never contains any position.
				normalVolumeRamp.Duration -= fadeInDuration;
			}

			if (hasFadeOutDuration) {
				fadeOutRamp = new Ramp { StartVolume = defaultVolume, EndVolume = 0.0f, StartTime = duration - fadeOutDuration, Duration = fadeOutDuration };
				normalVolumeRamp.Duration -= fadeOutDuration;
			}

			Log.Verbose("Volume ramps applied:");
			// Order matters only where ramps overlap: the first containing ramp wins, so the
			// stable ramp, then fade-in, then fade-out.
			ramps.Add(normalVolumeRamp);
			if (hasFadeInDuration) {
				ramps.Add(fadeInRamp);
			}
			if (hasFadeOutDuration) {
				ramps.Add(fadeOutRamp);
			}

			if (hasFadeInDuration) {
				Log.Verbose($"\tFade in from {fadeInRamp.StartVolume} to {fadeInRamp.EndVolume}, from {fadeInRamp.StartTime}->{fadeInRamp.Duration} seconds");
			}
			Log.Verbose($"\tStable volume of {defaultVolume}, from {normalVolumeRamp.StartTime}->{normalVolumeRamp.StartTime + normalVolumeRamp.Duration} seconds");
			if (hasFadeOutDuration) {
				Log.Verbose($"\tFade out from {fadeOutRamp.StartVolume} to {fadeOutRamp.EndVolume}, from {fadeOutRamp.StartTime}->{duration} seconds");
			}
		}

		public void Rebind(double playerCalculatedTrackDuration)
		{
			this.playerCalculatedTrackDuration = playerCalculatedTrackDuration;
			Bind();
		}

		/// <summary>
		/// Returns the volume of the first ramp containing the position. Positions outside every
		/// ramp, such as at or past the end of the track, keep the level the track ends on.
		/// </summary>
		public float VolumeAtPosition(double position)
		{
			for (var i = 0; i < ramps.Count; i++) {
				var ramp = ramps[i];

				if (!ramp.EncompassesPosition(position)) {
					continue;
				}

				return ramp.VolumeAtPosition(position);
			}

			// Also used for negative positions, which lie before every ramp.
			return fadeOutDuration > 0 ? 0.0f : defaultVolume;
		}

		public bool IsFadingOut(double position)
		{
			// Return true if the volume at the position in time is ramping down.

			for (var i = 0; i < ramps.Count; i++) {
				var ramp = ramps[i];

				if (!ramp.EncompassesPosition(position)) {
					continue;
				}

				// A ramp counts as descending only when its end volume is below its start; with a
				// positive defaultVolume only the fade-out ramp does.
				if (ramp.EndVolume < ramp.StartVolume) {
					return true;
				}
			}

			return false;
		}

		private struct Ramp
		{
			/// <summary>
			/// The default struct: all fields zero, so its duration of 0 means it contains no
			/// position.
			/// </summary>
			public static Ramp Empty;

			public float StartVolume;
			public float EndVolume;
			public double StartTime;
			public double Duration;

			public bool EncompassesPosition(double position)
			{
				// Half-open interval: a position equal to the end belongs to the next ramp, not
				// this one.
				return (position >= StartTime) && (position < StartTime + Duration);
			}

			public float VolumeAtPosition(double position)
			{
				// Volumes are compared after truncating to hundredths, so 0.504 and 0.509 both
				// give 50 and the ramp is treated as flat.
				if ((int)(EndVolume * 100) == (int)(StartVolume * 100)) {
					return StartVolume;
				}

				var volumeDifference = Math.Abs(EndVolume - StartVolume);
				var positionInRamp = position - StartTime;

				// Moves linearly by the absolute difference; fade-in 0 to 0.8 at 2.5 of 5 seconds
				// gives 0 minus 0.4, made 0.4 by Math.Abs, and fade-out 0.8 to 0 at 5 of 10
				// seconds gives 0.8 minus 0.4, also 0.4.
				return (float)Math.Abs(StartVolume - (volumeDifference * (positionInRamp / Duration)));
			}
		}
	}
}
