using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using tordaVel.API.Models;

namespace tordaVel.API.Client
{
	/// <summary>
	/// Client of the service's v2 API: the jukebox of a device, keyed by its device ID, under
	/// devices/{udid}/ (jukebox-requests, upcoming-songs), with camel-cased JSON. A failed call
	/// throws HttpRequestException.
	/// </summary>
	public class V2Client
	{
		static readonly JsonSerializerSettings jsonSettings = new JsonSerializerSettings { ContractResolver = new CamelCasePropertyNamesContractResolver() };

		readonly HttpClient client;

		/// <summary>
		/// A proxy, when given, is set on the handler (an HttpClientHandler).
		/// </summary>
		public V2Client(Uri baseAddress, AppType appType, HttpMessageHandler handler, WebProxy proxy)
		{
			if (proxy != null && handler is HttpClientHandler clientHandler)
			{
				clientHandler.Proxy = proxy;
				clientHandler.UseProxy = true;
			}

			client = new HttpClient(handler) { BaseAddress = baseAddress };
			client.DefaultRequestHeaders.Add("X-AppType", appType.ToString());
		}

		public async Task SetUpcomingJukeboxSongsForDeviceAsync(string udid, IEnumerable<UpcomingSong> upcomingSongs)
		{
			var content = new StringContent(JsonConvert.SerializeObject(upcomingSongs, jsonSettings), Encoding.UTF8, "application/json");
			using (var response = await client.PutAsync(DevicePath(udid, "upcoming-songs"), content).ConfigureAwait(false))
			{
				response.EnsureSuccessStatusCode();
			}
		}

		public async Task<IEnumerable<JukeboxSongRequest>> GetJukeboxSongRequestsForDeviceAsync(string udid)
		{
			using (var response = await client.GetAsync(DevicePath(udid, "jukebox-requests")).ConfigureAwait(false))
			{
				response.EnsureSuccessStatusCode();
				var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
				return JsonConvert.DeserializeObject<List<JukeboxSongRequest>>(json, jsonSettings);
			}
		}

		static string DevicePath(string udid, string resource)
		{
			return "devices/" + Uri.EscapeDataString(udid) + "/" + resource;
		}
	}
}
