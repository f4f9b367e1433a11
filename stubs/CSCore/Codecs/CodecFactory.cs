// Stands in for CSCore's CodecFactory: MPEG audio files are decoded by the NLayer package.
using System;
using NLayer;

namespace CSCore.Codecs
{
    public class CodecFactory
    {
        private static readonly Lazy<CodecFactory> instance = new Lazy<CodecFactory>(() => new CodecFactory());

        private CodecFactory() { }

        public static CodecFactory Instance => instance.Value;

        /// <summary>
        /// Opens the file at the path, whatever its extension, as MPEG audio.
        /// </summary>
        public IWaveSource GetCodec(string path)
        {
            return new MpegSource(new MpegFile(path));
        }

        /// <summary>
        /// Decoded 32-bit float samples of an MPEG file. Reads and seeks are serialised, since the
        /// output reads on its own thread while callers seek and read the position.
        /// </summary>
        private class MpegSource : IWaveSource
        {
            private readonly MpegFile file;
            private readonly object sync = new object();

            public MpegSource(MpegFile file)
            {
                this.file = file;
                WaveFormat = new WaveFormat(file.SampleRate, 32, file.Channels);
            }

            public WaveFormat WaveFormat { get; }

            public long Position
            {
                get { lock (sync) return file.Position; }
                set { lock (sync) file.Position = value; }
            }

            public long Length
            {
                get { lock (sync) return file.Length; }
            }

            public int Read(byte[] buffer, int offset, int count)
            {
                lock (sync) return file.ReadSamples(buffer, offset, count);
            }

            public void Dispose()
            {
                lock (sync) file.Dispose();
            }
        }
    }
}
