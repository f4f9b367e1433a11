// Stands in for CSCore's WasapiOut: plays the source silently in real time on the chosen device.
using System;
using System.Diagnostics;
using System.Threading;
using CSCore.CoreAudioAPI;

namespace CSCore.SoundOut
{
    /// <summary>
    /// While playing, a background thread reads from the source as fast as real time goes, so the
    /// source's position advances as it would through a sound card, and the output stops and
    /// raises Stopped when the source ends. Nothing is heard.
    /// </summary>
    public class WasapiOut : IDisposable
    {
        private readonly object sync = new object();
        /// <summary>
        /// Runs only while Playing, so elapsed time is the time played since the thread started.
        /// </summary>
        private readonly Stopwatch clock = new Stopwatch();
        private IWaveSource source;
        private Thread thread;
        private PlaybackState playbackState = PlaybackState.Stopped;

        public MMDevice Device { get; set; }

        public StreamRoutingOptions StreamRoutingOptions { get; set; }

        public PlaybackState PlaybackState
        {
            get { lock (sync) return playbackState; }
        }

        /// <summary>
        /// The stream's volume, 0 to 1.
        /// </summary>
        public float Volume { get; set; } = 1;

        public event EventHandler<PlaybackStoppedEventArgs> Stopped;

        /// <summary>
        /// Opens a stream on Device, which gives this process an audio session on it.
        /// </summary>
        public void Initialize(IWaveSource source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
            if (Device == null || Device.DeviceState != DeviceState.Active) throw new InvalidOperationException("No active output device to initialise.");
            if (PlaybackState != PlaybackState.Stopped) throw new InvalidOperationException("The output is playing.");

            Device.Endpoint.OpenSession(Process.GetCurrentProcess().Id);
            this.source = source;
        }

        public void Play()
        {
            lock (sync)
            {
                if (source == null) throw new InvalidOperationException("The output is not initialised.");
                if (playbackState == PlaybackState.Playing) return;

                playbackState = PlaybackState.Playing;
                if (thread == null)
                {
                    clock.Reset();
                    thread = new Thread(Render) { IsBackground = true, Name = nameof(WasapiOut) };
                    thread.Start();
                }
                clock.Start();
                Monitor.PulseAll(sync);
            }
        }

        public void Pause()
        {
            lock (sync)
            {
                if (playbackState != PlaybackState.Playing) return;

                playbackState = PlaybackState.Paused;
                clock.Stop();
            }
        }

        private void Render()
        {
            var format = source.WaveFormat;
            var buffer = new byte[format.BytesPerSecond / 10 / format.BlockAlign * format.BlockAlign];
            long rendered = 0;
            while (true)
            {
                long due;
                lock (sync)
                {
                    while (playbackState == PlaybackState.Paused) Monitor.Wait(sync);
                    if (playbackState == PlaybackState.Stopped) return;

                    due = (long)(clock.Elapsed.TotalSeconds * format.BytesPerSecond);
                    due -= due % format.BlockAlign;
                }

                while (rendered < due)
                {
                    var read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, due - rendered));
                    if (read <= 0)
                    {
                        // End of the source.
                        if (Stop()) Stopped?.Invoke(this, new PlaybackStoppedEventArgs());
                        return;
                    }
                    rendered += read;
                }

                Thread.Sleep(10);
            }
        }

        /// <summary>
        /// True when the output was playing or paused and is now stopped.
        /// </summary>
        private bool Stop()
        {
            Thread renderThread;
            lock (sync)
            {
                if (playbackState == PlaybackState.Stopped) return false;

                playbackState = PlaybackState.Stopped;
                clock.Stop();
                renderThread = thread;
                thread = null;
                Monitor.PulseAll(sync);
            }
            if (renderThread != Thread.CurrentThread) renderThread?.Join();
            return true;
        }

        /// <summary>
        /// Stops the output, raising Stopped if it was playing or paused. The source stays open.
        /// </summary>
        public void Dispose()
        {
            if (Stop()) Stopped?.Invoke(this, new PlaybackStoppedEventArgs());
            source = null;
        }
    }
}
