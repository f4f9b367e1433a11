// Stands in for the Google Analytics plugin: hits are written to the debug trace instead of being sent.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Plugin.GoogleAnalytics
{
    public class GoogleAnalytics
    {
        private static readonly Lazy<GoogleAnalytics> current = new Lazy<GoogleAnalytics>(() => new GoogleAnalytics());

        private GoogleAnalytics() { }

        public static GoogleAnalytics Current => current.Value;

        public Config Config { get; } = new Config();

        /// <summary>
        /// Null until InitTracker.
        /// </summary>
        public Tracker Tracker { get; private set; }

        public void InitTracker()
        {
            if (string.IsNullOrEmpty(Config.TrackingId)) throw new InvalidOperationException("Config.TrackingId is needed.");
            Tracker = new Tracker(Config);
        }
    }

    public class Config
    {
        public string TrackingId { get; set; }

        public string AppId { get; set; }

        public string AppName { get; set; }

        public string AppVersion { get; set; }
    }

    public class Tracker
    {
        private readonly Config config;
        private readonly Dictionary<int, string> customDimensions = new Dictionary<int, string>();

        internal Tracker(Config config)
        {
            this.config = config;
        }

        /// <summary>
        /// The value goes with every later hit; null removes it.
        /// </summary>
        public void SetCustomDimension(int index, string value)
        {
            lock (customDimensions)
            {
                if (value == null) customDimensions.Remove(index);
                else customDimensions[index] = value;
            }
        }

        public void SendView(string screenName)
        {
            string dimensions;
            lock (customDimensions)
            {
                dimensions = string.Join(" ", customDimensions.OrderBy(d => d.Key).Select(d => $"cd{d.Key}={d.Value}"));
            }
            Trace.WriteLine($"Analytics {config.TrackingId} {config.AppName} {config.AppVersion}: screen view '{screenName}' {dimensions}");
        }
    }
}
