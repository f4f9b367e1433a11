/*
 * Wraps the CSCore-based player behind the same IAudioPlayer surface and adds a timer that reports
 * the playback position. The constructor checks the media, turns its URI into a local path or
 * absolute URI, creates the native player, subscribes to its events and loads the audio,
 * rethrowing any failure. It records the SynchronizationContext of the constructing thread.
 * PositionChanged, TrackCompleted and PlaybackFailed are posted to that context when one exists,
 * and raised on the calling thread otherwise. Play and Pause start and stop a 250 ms timer that
 * posts the position; every other member passes straight through to the native player.
 */
using System;
using System.IO;
using System.Threading;
using Timer = System.Timers.Timer;

namespace tordaVel.Audio
{
    /// <summary>
    /// Wrapper for a native audio player object implementation
    /// Allows backend player to be swapped out without changes in external code
    /// </summary>
    public class Player : IAudioPlayer, IDisposable
    {
        /// <summary>
        /// Carries a position value read at the moment the handler is invoked.
        /// </summary>
        public class PositionChangedEventArgs : EventArgs
        {
            public PositionChangedEventArgs(TimeSpan position)
            {
                Position = position;
            }

            public TimeSpan Position { get; private set; }
        }

        /// <summary>
        /// Fixed to CSCore; it does not consult the native player.
        /// </summary>
        public static CompressorType CompressorType { get { return CompressorType.CSCore; } }

        private IAudioPlayer nativePlayer;
        /// <summary>
        /// Captured at construction; it is null when the player is built on a thread without a
        /// context, such as a thread pool thread.
        /// </summary>
        private SynchronizationContext syncContext;
        public Uri AudioURL { get; private set; }

        #region Construction

        public Player(tordaVel.Models.IAudioMedia audioMedia)
        {
            using (var group = new Log.Group($"Audio.Player()", 50))
            {
                group.Info($"Creating new wrapper player for audio <{audioMedia?.ID}> '{audioMedia?.Title}'.");

                if (audioMedia == null) throw new ArgumentNullException("audioMedia");
                if (audioMedia.URL == null) throw new ArgumentNullException("audioMedia.URL");
                AudioURL = audioMedia.URL;

                string url;
                if (AudioURL.IsFile)
                {
                    url = AudioURL.LocalPath;
                }
                else
                {
                    url = AudioURL.AbsoluteUri;
                }

                group.Info($"Audio URL to load is <{url}>.");

                try
                {
                    group.Info("Creating native player.");
                    // CSCorePlayer throws when AudioManager has no current device; that exception
                    // is logged and rethrown here.
                    nativePlayer = new CSCorePlayer();
                    group.Info($"Created native player of type {nativePlayer.GetType().Name}.");
                }
                catch (Exception ex)
                {
                    group.Error("Couldn't create a native player.", ex);
                    throw ex;
                }

                // The native player's events are relayed through OnTrackCompleted and
                // OnPlaybackFailed, which move them onto syncContext.
                nativePlayer.TrackCompleted += OnTrackCompleted;
                nativePlayer.PlaybackFailed += OnPlaybackFailed;

                group.Info("Loading audio into native player.");
                try
                {
                    LoadAudio(url);
                }
                catch (Exception ex)
                {
                    group.Error("Couldn't load audio into native player.", ex);
                    throw ex;
                }

                group.Info("Setting up playback timer.");
                // Timer ticks and native events arrive on other threads, so handlers are moved
                // onto this context when it exists.
                syncContext = SynchronizationContext.Current;
                playbackTimer = new Timer(playbackTimerFrequency.TotalMilliseconds) { AutoReset = true };
                playbackTimer.Elapsed += OnTimerFired;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// Loads into the same native player and leaves AudioURL unchanged.
        /// </summary>
        public void LoadAudio(string audioURL)
        {
            nativePlayer.LoadAudio(audioURL);
        }

        // How long the track lasts
        public TimeSpan Duration
        {
            get
            {
                return nativePlayer.Duration;
            }
        }

        public bool IsPlaying
        {
            get
            {
                return nativePlayer.IsPlaying;
            }
        }

        // Where we are in the track
        public TimeSpan Position
        {
            get
            {
                return nativePlayer.Position;
            }
            set
            {
                nativePlayer.Position = value;
            }
        }

        public float Volume
        {
            // Read-only here; the volume is driven by the ramps set through ApplyVolumeRamps.
            get { return nativePlayer.Volume; }
        }

        public bool IsFadingOut
        {
            get { return nativePlayer.IsFadingOut; }
        }

        public bool CompressorEnabled
        {
            get { return nativePlayer.CompressorEnabled; }
            set { nativePlayer.CompressorEnabled = value; }
        }

        #endregion

        #region Playback Controls

        // Start or resume the playback
        public void Play()
        {
            nativePlayer.Play();
            // The timer starts after the native player does, and an immediate PostPosition updates
            // listeners without waiting for the first tick.
            playbackTimer.Start();
            PostPosition();
        }

        public void Pause()
        {
            nativePlayer.Pause();
            // Stopping the timer and then posting once leaves listeners with the paused position.
            playbackTimer.Stop();
            PostPosition();
        }

        public void ApplyVolumeRamps(float defaultVolume, TimeSpan fadeInDuration, TimeSpan fadeOutDuration, TimeSpan estimatedAudioDuration)
        {
            nativePlayer.ApplyVolumeRamps(defaultVolume, fadeInDuration, fadeOutDuration, estimatedAudioDuration);
        }

        public Tuple<float, float> GetCompressorSettingValueRange(CompressorSetting setting)
        {
            return nativePlayer.GetCompressorSettingValueRange(setting);
        }

        public float GetCompressorSettingDefaultValue(CompressorSetting setting)
        {
            return nativePlayer.GetCompressorSettingDefaultValue(setting);
        }

        public float GetCompressorSettingValue(CompressorSetting setting)
        {
            return nativePlayer.GetCompressorSettingValue(setting);
        }

        public void ApplyCompressorSettingValue(CompressorSetting setting, float value)
        {
            nativePlayer.ApplyCompressorSettingValue(setting, value);
        }

        #endregion

        #region Events

        private readonly TimeSpan playbackTimerFrequency = TimeSpan.FromMilliseconds(250);
        private Timer playbackTimer;

        /// <summary>
        /// Runs on a thread pool thread raised by System.Timers.Timer; PostPosition moves the event
        /// onto syncContext.
        /// </summary>
        private void OnTimerFired(object sender, EventArgs e)
        {
            PostPosition();
        }

        public event EventHandler<PositionChangedEventArgs> PositionChanged;

        private void PostPosition()
        {
            if (syncContext != null)
            {
                syncContext.Post(_ =>
                {
                    // Position is read inside the posted callback, so listeners get the position
                    // at the time the callback runs, not when it was posted.
                    PositionChanged?.Invoke(this, new PositionChangedEventArgs(Position));
                }, null);
            }
            else
            {
                PositionChanged?.Invoke(this, new PositionChangedEventArgs(Position));
            }
        }

        public event EventHandler TrackCompleted;

        public event EventHandler<ErrorEventArgs> PlaybackFailed;

        private void OnTrackCompleted(object sender, EventArgs e)
        {
            if (syncContext != null)
            {
                syncContext.Post(_ =>
                {
                    // The sender is the native player, which passes itself, so handlers see the
                    // CSCorePlayer rather than this wrapper; this is used only when sender is
                    // null.
                    TrackCompleted?.Invoke(sender ?? this, null);
                }, null);
            }
            else
            {
                TrackCompleted?.Invoke(sender ?? this, null);
            }
        }

        private void OnPlaybackFailed(object sender, ErrorEventArgs e)
        {
            if (syncContext != null)
            {
                syncContext.Post(_ =>
                {
                    PlaybackFailed?.Invoke(sender ?? this, e);
                }, null);
            }
            else
            {
                PlaybackFailed?.Invoke(sender ?? this, e);
            }
        }

        #endregion

        #region Disposal

        /// <summary>
        /// Makes Dispose run only once; a second call does nothing.
        /// </summary>
        bool disposed = false;

        // Public implementation of Dispose pattern callable by consumers.
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!disposed)
            {
                if (disposing)
                {
                    // The handler is removed and the timer closed before the native player is
                    // disposed, so later ticks no longer call PostPosition.
                    playbackTimer.Elapsed -= OnTimerFired;
                    playbackTimer.Close();
                    playbackTimer.Dispose();

                    (nativePlayer as IDisposable)?.Dispose();
                }

                disposed = true;
            }
        }

        #endregion
    }
}
