// Stands in for CSCore's DmoCompressorEffect, the DirectX compressor as a wave source stage.
using System;

namespace CSCore.DMO.Effects
{
    /// <summary>
    /// A feed-forward compressor over the 32-bit float samples of its source: above Threshold
    /// (dB) the level is divided down by Ratio, following the peak level with Attack and Release
    /// (ms), then Gain (dB) is applied. Position and Length are the source's.
    /// </summary>
    public class DmoCompressorEffect : IWaveSource
    {
        private readonly IWaveSource source;
        private float envelope;

        public DmoCompressorEffect(IWaveSource source)
        {
            this.source = source ?? throw new ArgumentNullException(nameof(source));
        }

        public bool IsEnabled { get; set; } = true;

        public float Threshold { get; set; } = -20;

        public float Ratio { get; set; } = 3;

        public float Attack { get; set; } = 10;

        public float Release { get; set; } = 200;

        public float Gain { get; set; } = 0;

        public WaveFormat WaveFormat => source.WaveFormat;

        public long Position
        {
            get { return source.Position; }
            set { source.Position = value; }
        }

        public long Length => source.Length;

        public int Read(byte[] buffer, int offset, int count)
        {
            var read = source.Read(buffer, offset, count);
            if (IsEnabled) Compress(buffer, offset, read);
            return read;
        }

        private void Compress(byte[] buffer, int offset, int count)
        {
            var channels = WaveFormat.Channels;
            var sampleRate = WaveFormat.SampleRate;
            var attack = (float)Math.Exp(-1000 / (Math.Max(Attack, 0.01f) * sampleRate));
            var release = (float)Math.Exp(-1000 / (Math.Max(Release, 0.01f) * sampleRate));
            var slope = 1 - 1 / Math.Max(Ratio, 1);
            var frameBytes = channels * 4;

            for (var frame = offset; frame + frameBytes <= offset + count; frame += frameBytes)
            {
                var peak = 0f;
                for (var c = 0; c < channels; c++)
                {
                    peak = Math.Max(peak, Math.Abs(BitConverter.ToSingle(buffer, frame + c * 4)));
                }

                var coefficient = peak > envelope ? attack : release;
                envelope = coefficient * envelope + (1 - coefficient) * peak;

                var levelDb = 20 * Math.Log10(envelope + 1e-9);
                var reductionDb = levelDb > Threshold ? (levelDb - Threshold) * slope : 0;
                var gain = (float)Math.Pow(10, (Gain - reductionDb) / 20);

                for (var c = 0; c < channels; c++)
                {
                    var at = frame + c * 4;
                    var sample = BitConverter.ToSingle(buffer, at) * gain;
                    Buffer.BlockCopy(BitConverter.GetBytes(sample), 0, buffer, at, 4);
                }
            }
        }

        public void Dispose()
        {
            source.Dispose();
        }
    }
}
