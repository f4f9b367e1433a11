/*
 * Declares the contract an audio backend meets: load a URL, play, pause, seek, report position,
 * volume and fade state, signal completion or failure through events, and read or write compressor
 * parameters chosen by CompressorSetting.
 */
using System;

namespace tordaVel.Audio
{
	public enum CompressorSetting
	{
		Threshold,
		Ratio,
		Attack,
		Release,
		OutputGain
	}

	public enum CompressorType
	{
		None,
		Superpowered,
		CSCore
	}

	public interface IAudioPlayer
	{
		void LoadAudio(string audioURL);

		bool IsPlaying { get; }
		TimeSpan Position { get; set; }
		TimeSpan Duration { get; }
		float Volume { get; }
		bool IsFadingOut { get; }
		bool CompressorEnabled { get; set; }

		event EventHandler TrackCompleted;
		event EventHandler<ErrorEventArgs> PlaybackFailed;

		void Play();
		void Pause();
		void ApplyVolumeRamps(float defaultVolume, TimeSpan fadeInDuration, TimeSpan fadeOutDuration, TimeSpan estimatedAudioDuration);
		/// <summary>
		/// Returns an ordered pair, not a guaranteed (smaller, larger) pair: the Superpowered
		/// backend gives Threshold as (0, -40).
		/// </summary>
		Tuple<float, float> GetCompressorSettingValueRange(CompressorSetting setting);
		float GetCompressorSettingDefaultValue(CompressorSetting setting);
		float GetCompressorSettingValue(CompressorSetting setting);
		void ApplyCompressorSettingValue(CompressorSetting setting, float value);
	}
}
