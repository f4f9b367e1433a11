// Stands in for the LogDNA Serilog sink: events are appended to a log file on this machine instead of being sent.
using System;
using System.IO;
using System.Linq;
using System.Text;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace Serilog
{
    public static class LogDNALoggerConfigurationExtensions
    {
        /// <summary>
        /// Keeps the events at minimumLevel and above in [local application data]/sourceName/Logs/sourceName.log.
        /// The API key is not used.
        /// </summary>
        public static LoggerConfiguration LogDNA(this LoggerSinkConfiguration sinkConfiguration, string apiKey, string sourceName, string tags, LogEventLevel minimumLevel)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), sourceName, "Logs");
            return sinkConfiguration.Sink(new LogDNASink(Path.Combine(folder, sourceName + ".log"), sourceName, tags), minimumLevel);
        }
    }

    internal class LogDNASink : ILogEventSink, IDisposable
    {
        /// <summary>
        /// A file that has grown past this size is started afresh when the sink opens it.
        /// </summary>
        private const long MaximumFileLength = 10 * 1024 * 1024;

        private readonly string sourceName;
        private readonly string tags;
        private readonly StreamWriter writer;

        public LogDNASink(string path, string sourceName, string tags)
        {
            this.sourceName = sourceName;
            this.tags = tags;
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            var file = new FileInfo(path);
            var mode = file.Exists && file.Length > MaximumFileLength ? FileMode.Create : FileMode.Append;
            writer = new StreamWriter(new FileStream(path, mode, FileAccess.Write, FileShare.ReadWrite), new UTF8Encoding(false)) { AutoFlush = true };
        }

        /// <summary>
        /// One line per event: time, level, source and tags, message, then the properties; the
        /// exception, if any, follows on its own lines.
        /// </summary>
        public void Emit(LogEvent logEvent)
        {
            var properties = string.Join(", ", logEvent.Properties.Select(p => $"{p.Key}={p.Value}"));
            var line = $"{logEvent.Timestamp:o} [{logEvent.Level}] {sourceName} ({tags}) {logEvent.RenderMessage()} {{{properties}}}";
            lock (writer)
            {
                writer.WriteLine(line);
                if (logEvent.Exception != null) writer.WriteLine(logEvent.Exception);
            }
        }

        public void Dispose()
        {
            lock (writer) writer.Dispose();
        }
    }
}
