// Stands in for CSCore's wave sources (IWaveSource, WaveFormat and the TimeSpan position extensions).
using System;

namespace CSCore
{
    /// <summary>
    /// A seekable stream of decoded audio. Position and Length count bytes of WaveFormat.
    /// </summary>
    public interface IWaveSource : IDisposable
    {
        WaveFormat WaveFormat { get; }

        long Position { get; set; }

        long Length { get; }

        int Read(byte[] buffer, int offset, int count);
    }

    /// <summary>
    /// PCM layout of a source. The sources here carry 32-bit float samples.
    /// </summary>
    public class WaveFormat
    {
        public WaveFormat(int sampleRate, int bitsPerSample, int channels)
        {
            SampleRate = sampleRate;
            BitsPerSample = bitsPerSample;
            Channels = channels;
        }

        public int SampleRate { get; }

        public int BitsPerSample { get; }

        public int Channels { get; }

        /// <summary>
        /// Bytes of one frame: one sample for every channel.
        /// </summary>
        public int BlockAlign => Channels * BitsPerSample / 8;

        public int BytesPerSecond => SampleRate * BlockAlign;
    }

    public static class WaveSourceExtensions
    {
        public static TimeSpan GetPosition(this IWaveSource source)
        {
            return BytesToTime(source, source.Position);
        }

        /// <summary>
        /// Moves to the frame at or just before the given time.
        /// </summary>
        public static void SetPosition(this IWaveSource source, TimeSpan position)
        {
            var format = source.WaveFormat;
            var bytes = (long)(position.TotalSeconds * format.BytesPerSecond);
            source.Position = Math.Max(0, bytes - bytes % format.BlockAlign);
        }

        public static TimeSpan GetLength(this IWaveSource source)
        {
            return BytesToTime(source, source.Length);
        }

        private static TimeSpan BytesToTime(IWaveSource source, long bytes)
        {
            return TimeSpan.FromTicks(bytes * TimeSpan.TicksPerSecond / source.WaveFormat.BytesPerSecond);
        }
    }
}
