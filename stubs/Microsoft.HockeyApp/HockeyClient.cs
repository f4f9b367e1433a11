// Stands in for HockeyApp's HockeyClient: crash reports are not uploaded, as no crash service can be reached.
using System;
using System.Threading.Tasks;

namespace Microsoft.HockeyApp
{
    public class HockeyClient
    {
        private static readonly Lazy<HockeyClient> current = new Lazy<HockeyClient>(() => new HockeyClient());

        private string appIdentifier;

        private HockeyClient() { }

        public static HockeyClient Current => current.Value;

        public void Configure(string appIdentifier)
        {
            if (string.IsNullOrEmpty(appIdentifier)) throw new ArgumentException("An app identifier is needed.", nameof(appIdentifier));
            this.appIdentifier = appIdentifier;
        }

        /// <summary>
        /// Completes with false: no crash report was sent.
        /// </summary>
        public Task<bool> SendCrashesAsync(bool sendAutomatically)
        {
            if (appIdentifier == null) throw new InvalidOperationException("Configure must be called first.");
            return Task.FromResult(false);
        }
    }
}
