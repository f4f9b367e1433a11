/*
 * Plays one audio file through WASAPI using CSCore, with a DMO compressor placed between the
 * decoded source and the output. The constructor binds a WasapiOut to AudioManager's current
 * device and throws if there is none. LoadAudio must run next: it builds the decoder, wraps it in
 * the compressor and initialises the output, and volume, playback and compressor calls depend on
 * it. Once Play starts, a 250 ms timer feeds the playback position to the VolumeRampManager set up
 * by ApplyVolumeRamps, which drives Volume for fades. The output's Stopped event is reported as
 * TrackCompleted, and Play and Pause report errors through PlaybackFailed instead of throwing.
 */
using System;
using System.ComponentModel;
using System.Timers;
using CSCore;
using CSCore.Codecs;
using CSCore.DMO.Effects;
using CSCore.SoundOut;
using Timer = System.Timers.Timer;

namespace tordaVel.Audio
{
    public class CSCorePlayer : Component, IAudioPlayer
    {
        private WasapiOut soundOut;
        /// <summary>
        /// Set only after LoadAudio initialises soundOut, and cleared on Dispose; Volume and
        /// IsPlaying read soundOut only while it is true.
        /// </summary>
        private bool soundOutInitialised;

        /// <summary>
        /// Decoder for the file. Position and length are read from it directly, beneath the
        /// compressor.
        /// </summary>
        private IWaveSource rawWaveSource;
        /// <summary>
        /// Wraps rawWaveSource and is what soundOut plays; it exists only after LoadAudio.
        /// </summary>
        private DmoCompressorEffect compressorEnabledWaveSource;

        /// <summary>
        /// Null until ApplyVolumeRamps runs; while it is null, the timer leaves Volume alone.
        /// </summary>
        private VolumeRampManager volumeRampManager;

        public CSCorePlayer()
        {
            using (var group = new Log.Group($"{nameof(CSCorePlayer)}()", 10))
            {
                group.Info($"Getting current device from {nameof(AudioManager)}.");
                var currentDevice = AudioManager.Instance.CurrentDevice;
                if (currentDevice != null)
                {
                    group.Info($"Got current device '{currentDevice.FriendlyName}'. Binding sound output.");
                    // The device is taken from AudioManager once, here, and stays fixed for this
                    // player's lifetime.
                    soundOut = new WasapiOut
                    {
                        Device = AudioManager.Instance.CurrentDevice,
                        StreamRoutingOptions = StreamRoutingOptions.Disabled,
                    };
                    soundOut.Stopped += OnSoundOutStopped;
                }
                else
                {
                    throw new Exception(Strings.PlaybackNoAudioOutputsAvailable);
                }
            }
        }

        /// <summary>
        /// Called from the position timer's thread. The manager is read once into a local, so a
        /// replacement by ApplyVolumeRamps during the call cannot mix two managers.
        /// </summary>
        private void ProcessVolumeRamps(TimeSpan position)
        {
            var vrMgr = volumeRampManager;
            if (vrMgr != null)
            {
                var duration = Duration;
                // Rebinds whenever the reported length changes. For example, if Duration moves
                // from the initial zero to 180 s, Rebind(180) runs once.
                if (duration != lastDuration)
                {
                    vrMgr.Rebind(duration.TotalSeconds);
                    lastDuration = duration;
                }
                var vol = vrMgr.VolumeAtPosition(position.TotalSeconds);
                // Volume is set only when the ramp value changes. lastVolume starts at
                // float.Epsilon, so a first ramp value of 0 is still applied.
                if (vol != lastVolume)
                {
                    Volume = vol;
                    lastVolume = vol;
                }
            }
        }

        public bool IsPlaying
        {
            get
            {
                // False before LoadAudio and after Dispose, whatever soundOut itself reports.
                return soundOutInitialised && soundOut.PlaybackState == PlaybackState.Playing;
            }
        }

        public TimeSpan Position
        {
            get
            {
                return rawWaveSource?.GetPosition() ?? TimeSpan.Zero;
            }
            // Seeks on the decoder; ignored when nothing is loaded.
            set { rawWaveSource?.SetPosition(value); }
        }

        public TimeSpan Duration
        {
            get
            {
                return rawWaveSource?.GetLength() ?? TimeSpan.Zero;
            }
        }

        public float Volume
        {
            get
            {
                if (!soundOutInitialised) return 0;

                return soundOut.Volume;
            }
            set
            {
                // Writes made before LoadAudio are dropped, not remembered.
                if (soundOutInitialised)
                {
                    // Ensure value is between 0 and 1.
                    soundOut.Volume = value.Clamp(0, 1);
                }
            }
        }

        public bool IsFadingOut
        {
            // False when no ramps have been applied.
            get { return volumeRampManager?.IsFadingOut(Position.TotalSeconds) == true; }
        }

        public bool CompressorEnabled
        {
            // Toggles the effect in place; the compressor exists only once LoadAudio has created
            // it.
            get { return compressorEnabledWaveSource.IsEnabled; }
            set { compressorEnabledWaveSource.IsEnabled = value; }
        }

        private TimeSpan lastDuration = TimeSpan.Zero;
        /// <summary>
        /// Last values handled by ProcessVolumeRamps; the zero duration matches what Duration
        /// reports when nothing is loaded.
        /// </summary>
        private float lastVolume = float.Epsilon;

        public void LoadAudio(string audioURL)
        {
            using (var group = new Log.Group($"{nameof(CSCorePlayer)}.{nameof(LoadAudio)}()", 50))
            {
                rawWaveSource = CodecFactory.Instance.GetCodec(audioURL);
                if (rawWaveSource == null) throw new Exception($"Couldn't load codec for file at URL {audioURL}.");

                compressorEnabledWaveSource = new DmoCompressorEffect(rawWaveSource);
                if (compressorEnabledWaveSource == null) throw new Exception($"Couldn't load compressor.");

                // soundOut plays the compressor's output, so compressor settings change what is
                // heard.
                soundOut.Initialize(compressorEnabledWaveSource);
                soundOutInitialised = true;
            }
        }

        private Timer positionTimer;

        public void Play()
        {
            using (var group = new Log.Group($"{nameof(CSCorePlayer)}.{nameof(Play)}()", 10))
            {
                try
                {
                    soundOut.Play();

                    // Created on the first Play and only restarted on later calls; Pause leaves it
                    // running.
                    if (positionTimer == null)
                    {
                        positionTimer = new Timer(250) { AutoReset = true };
                        positionTimer.Elapsed += (sender, e) =>
                        {
                            ProcessVolumeRamps(Position);
                        };
                    }
                    positionTimer.Start();
                }
                catch (Exception e)
                {
                    // Errors are logged and raised as PlaybackFailed instead of reaching the
                    // caller.
                    group.Error(e.Message, e);
                    PlaybackFailed?.Invoke(this, new ErrorEventArgs(e.Message));
                }
            }
        }

        public void Pause()
        {
            using (var group = new Log.Group($"{nameof(CSCorePlayer)}.{nameof(Pause)}()", 25))
            {
                try
                {
                    // Pausing before LoadAudio does nothing.
                    if (soundOutInitialised)
                    {
                        soundOut?.Pause();
                    }
                }
                catch (Exception e)
                {
                    group.Error(e.Message, e);
                    PlaybackFailed?.Invoke(this, new ErrorEventArgs(e.Message));
                }
            }
        }

        public void ApplyVolumeRamps(float defaultVolume, TimeSpan fadeInDuration, TimeSpan fadeOutDuration, TimeSpan estimatedAudioDuration)
        {
            // Passes both the decoder's current Duration and the caller's estimate.
            // ProcessVolumeRamps later rebinds the manager whenever Duration changes.
            volumeRampManager = new VolumeRampManager(defaultVolume,
                                                      fadeInDuration.TotalSeconds,
                                                      fadeOutDuration.TotalSeconds,
                                                      Duration.TotalSeconds,
                                                      estimatedAudioDuration.TotalSeconds);
            // At or before the start, volume is set to 0 so playback begins silent and the timer
            // raises it along the fade-in. This takes effect only once LoadAudio has run.
            if (Position.TotalSeconds <= 0)
            {
                // Controlled externally
                Volume = 0;
            }
        }

        /// <summary>
        /// Attack and Release ranges are in seconds, matching the conversion in
        /// GetCompressorSettingValue. Unknown settings get (float.Epsilon, float.Epsilon).
        /// </summary>
        public Tuple<float, float> GetCompressorSettingValueRange(CompressorSetting setting)
        {
            switch (setting)
            {
                case CompressorSetting.Threshold: return new Tuple<float, float>(0, -60);
                case CompressorSetting.Ratio: return new Tuple<float, float>(1, 100);
                case CompressorSetting.Attack: return new Tuple<float, float>(0.00001f, 0.5f);
                case CompressorSetting.Release: return new Tuple<float, float>(0.05f, 3);
                case CompressorSetting.OutputGain: return new Tuple<float, float>(-60, 60);
                default: return new Tuple<float, float>(float.Epsilon, float.Epsilon);
            }
        }

        public float GetCompressorSettingDefaultValue(CompressorSetting setting)
        {
            switch (setting)
            {
                case CompressorSetting.Threshold: return -20;
                case CompressorSetting.Ratio: return 3;
                case CompressorSetting.Attack: return 0.01f; // 10 millis
                case CompressorSetting.Release: return 0.2f; // 200 millis
                case CompressorSetting.OutputGain: return 0;
                default: throw new InvalidOperationException($"CompressorSetting value {(int)setting} not supported.");
            }
        }

        /// <summary>
        /// The effect holds Attack and Release in milliseconds, so they are divided by 1000 here;
        /// 10 ms is returned as 0.01. Unknown settings return float.Epsilon.
        /// </summary>
        public float GetCompressorSettingValue(CompressorSetting setting)
        {
            switch (setting)
            {
                case CompressorSetting.Threshold: return compressorEnabledWaveSource.Threshold;
                case CompressorSetting.Ratio: return compressorEnabledWaveSource.Ratio;
                case CompressorSetting.Attack: return compressorEnabledWaveSource.Attack / 1000;
                case CompressorSetting.Release: return compressorEnabledWaveSource.Release / 1000;
                case CompressorSetting.OutputGain: return compressorEnabledWaveSource.Gain;
                default: return float.Epsilon;
            }
        }

        /// <summary>
        /// The reverse of GetCompressorSettingValue: Attack and Release are given in seconds and
        /// multiplied by 1000, so 0.2 becomes 200. Unknown settings are ignored.
        /// </summary>
        public void ApplyCompressorSettingValue(CompressorSetting setting, float value)
        {
            switch (setting)
            {
                case CompressorSetting.Threshold: compressorEnabledWaveSource.Threshold = value; break;
                case CompressorSetting.Ratio: compressorEnabledWaveSource.Ratio = value; break;
                case CompressorSetting.Attack: compressorEnabledWaveSource.Attack = value * 1000; break;
                case CompressorSetting.Release: compressorEnabledWaveSource.Release = value = value * 1000; break;
                case CompressorSetting.OutputGain: compressorEnabledWaveSource.Gain = value; break;
            }
        }

        public event EventHandler TrackCompleted;

        public event EventHandler<ErrorEventArgs> PlaybackFailed;

        /// <summary>
        /// Every Stopped event from the output, whatever caused it, is reported as TrackCompleted
        /// with null arguments.
        /// </summary>
        private void OnSoundOutStopped(object sender, CSCore.SoundOut.PlaybackStoppedEventArgs e)
        {
            TrackCompleted?.Invoke(this, null);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is stopped first so no ramp tick touches the output during teardown;
                // clearing soundOutInitialised stops Volume and IsPlaying from reading soundOut.
                positionTimer?.Stop();
                positionTimer?.Dispose();

                // Detached before disposal, so a Stopped event raised during teardown does not
                // reach TrackCompleted.
                soundOut.Stopped -= OnSoundOutStopped;
                soundOutInitialised = false;
                try
                {
                    if (soundOut.Device != null && soundOut.Device.DeviceState == CSCore.CoreAudioAPI.DeviceState.Active)
                    {
                        // If device is null or deactivated, it will have already been disposed.
                        // And you get a deadlock if you try in those states!
                        soundOut.Dispose();
                    }
                    soundOut = null;
                    // The sources are released after the output that reads them. Errors anywhere
                    // in this block are logged and not rethrown.
                    compressorEnabledWaveSource?.Dispose();
                    compressorEnabledWaveSource = null;
                    rawWaveSource?.Dispose();
                    rawWaveSource = null;
                }
                catch (Exception e)
                {
                    Log.Error("Exception when disposing CSCore objects.", e);
                }
            }

            base.Dispose(disposing);
        }
    }
}
