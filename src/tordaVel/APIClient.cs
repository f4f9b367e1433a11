/*
 * Provides one process-wide API client, built by the static constructor. It points the V2 base
 * client at the configured base URL as the iOS app type, with a handler that decodes compressed
 * responses and a null proxy.
 */
using System;
using System.Net;
using System.Net.Http;
using tordaVel.API.Client;
using tordaVel.API.Models;
using WelbeBex.Xplat;
using static WelbeBex.Xplat.Bootstrapper;

namespace tordaVel
{
    public class APIClient : V2Client
    {
        #region Statics

        static readonly APIClient instance;

        public static APIClient Instance
        {
            get { return instance; }
        }

        #endregion

        /// <summary>
        /// Yields null, so no proxy object is passed to the base client.
        /// </summary>
        static WebProxy Proxy
        {
            get { return default; }
        }

        static HttpMessageHandler Handler
        {
            get
            {
                var handler = new HttpClientHandler();

                var httpClientHandler = handler as HttpClientHandler;
                // With this set, the handler asks for gzip or deflate responses and decodes them
                // before the base client reads the body.
                httpClientHandler.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

                return handler;
            }
        }

        static APIClient()
        {
            instance = new APIClient();
        }

        APIClient()
            : base(new Uri(BuildConfig.APIV2BaseURL), AppType.iOSApp, Handler, Proxy)
        {
        }
    }
}
