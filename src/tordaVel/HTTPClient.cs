/*
 * Builds requests to the app's API and turns their results into tasks that either yield the parsed
 * body or fail with a FriendlyError. APIRequest attaches stored credentials plus device, build and
 * location headers to each JSON call, and ProcessResult maps the HTTP outcome. DownloadMedia
 * instead uses a plain HttpClient to stream a song into a caller-supplied file, with progress
 * callbacks and cancellation. The location headers come from the value UpdateLocationHeader stores
 * in Settings.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading;
using System.Threading.Tasks;
using WelbeBex.Xplat;

namespace tordaVel
{
	public static class HTTPClient
	{
		/// <summary>
		/// Receives the bytes read so far and the expected total, or -1 when the server sends no
		/// length.
		/// </summary>
		public delegate void ProgressHandler(long currentBytes, long totalBytes);

		/// <summary>
		/// Request against the API base URL. Missing stored credentials become empty strings; when
		/// requiresAuthentication is false, callers may add their own credentials, as
		/// AuthenticateUser does.
		/// </summary>
		private class APIRequest : HTTPRequest
		{
			public APIRequest(HTTPMethod method, string path, bool requiresAuthentication = true)
				: base(method, new Uri(BuildConfig.APIBaseURL + path))
			{
				var httpExecutor = new HTTPNativeExecutor();

				if (requiresAuthentication)
					this.WithBasicAuthorization(Settings.Username ?? "", Settings.Password ?? "");

				var userAgent = AppInfo.Version;

				this.WithHeader("User-Agent", AppInfo.UserAgent);
				this.WithHeader("X-UDID", Settings.DeviceID);
				this.WithHeader("X-OSVersion", Host.OperatingSystem.Description() + " " + Host.OperatingSystemVersion);
				this.WithHeader("X-BuildVersionString", AppInfo.DisplayVersion);
				this.WithHeader("X-BuildNumber", AppInfo.DisplayRevision);
				this.WithHeader("X-AudioCompressor", Audio.Player.CompressorType.ToString());

				var lastKnownLocation = Settings.LastKnownLocation;
				// Location headers go out only when a non-empty location is stored. With
				// authorisation, coordinates are sent as invariant-culture "lat, lon", and
				// accuracy falls back to "0" when not positive; without it the coordinate header
				// reads "Denied".
				if (!lastKnownLocation.IsEmpty)
				{
					string latLon;
					string latLonAccuracy;

					if (LocationManager.Provider.AuthorisationStatus == AuthorisationStatus.Authorised)
					{
						latLon = FormattableString.Invariant($"{lastKnownLocation.Latitude}, {lastKnownLocation.Longitude}");
						latLonAccuracy = lastKnownLocation.Accuracy > 0 ? lastKnownLocation.Accuracy.ToString(System.Globalization.CultureInfo.InvariantCulture) : "0";
					}
					else
					{
						latLon = "Denied";
						latLonAccuracy = "0";
					}

					this.WithHeader("X-LAT-LON", latLon);
					this.WithHeader("X-LAT-LON-ACCURACY", latLonAccuracy);
				}
			}
		}

		/// <summary>
		/// Stores a non-empty location for the headers of later requests; an empty one leaves the
		/// stored value unchanged.
		/// </summary>
		public static void UpdateLocationHeader(Location location)
		{
			if (!location.IsEmpty)
				Settings.LastKnownLocation = location;
			else
				location = Settings.LastKnownLocation;
		}

		public static async Task<JSONObject> GetUpdateInfo()
		{
			var request = new APIRequest(HTTPMethod.GET, "/v1/updatecheck", false);
			var result = await request.ExecuteAsync<JSONObject>();

			return await ProcessResult(result);
		}

		public static async Task<JSONObject> AuthenticateUser(string username, string password)
		{
			// Sends the candidate credentials instead of the stored ones.
			var request = new APIRequest(HTTPMethod.GET, "/v1/users/me", false).WithBasicAuthorization(username, password);
			var result = await request.ExecuteAsync<JSONObject>();

			return await ProcessResult(result);
		}

		public static async Task<(
			System.Collections.Generic.List<Models.SubscriptionPlaylist> playlists,
			bool sizeLimitReached)> GetPlaylists()
		{
			var sizeLimitReached = false;

			// Sends the documents folder's total and free storage and the bytes of downloaded
			// media alongside the request.
			var request = new APIRequest(HTTPMethod.GET, "/v1/playlists")
				.WithHeader("X-TOTAL-SPACE", Host.GetTotalStorageSpace(App.Instance.DocumentsFolder).ToString())
				.WithHeader("X-FREE-SPACE", Host.GetFreeStorageSpace(App.Instance.DocumentsFolder).ToString())
				.WithHeader("X-SP-SONGS-SPACE", DownloadManager.Instance.GetTotalBytesDownloaded().ToString());

			var result = await request.ExecuteAsync<JSONArray>();

			// The flag depends only on whether the response carries the header, not on its value;
			// no response means false.
			sizeLimitReached = result.Response?.Headers.Contains("X-Disk-Space-Limit-Reached") ?? false;

			var bodyArray = await ProcessResult(result);

			var playlists = new System.Collections.Generic.List<Models.SubscriptionPlaylist>();
			foreach (var playlist in bodyArray.AsObjects())
				playlists.Add(Models.SubscriptionPlaylist.Create(playlist));

			return (playlists, sizeLimitReached);
		}

		/// <summary>
		/// Streams one song into outputStream. It throws on a non-success status, and through the
		/// token when cancelled before or during a read.
		/// </summary>
		public static async Task DownloadMedia(string mediaID, FileStream outputStream, CancellationToken token, ProgressHandler progressHandler)
		{
			var url = new Uri(BuildConfig.APIBaseURL + "/v1/songs/" + mediaID);

			using (var client = new HttpClient())
			{
				// The same 100 KiB figure sizes the read buffer below, so each read copies at most
				// 102,400 bytes.
				client.MaxResponseContentBufferSize = 100 * 1024;

				var authorizationParameter = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(Settings.Username + ":" + Settings.Password));
				client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Basic", authorizationParameter);


				client.DefaultRequestHeaders.Add("User-Agent", AppInfo.UserAgent);
				client.DefaultRequestHeaders.Add("X-UDID", Settings.DeviceID);
				client.DefaultRequestHeaders.Add("X-OSVersion", Host.OperatingSystem.Description() + " " + Host.OperatingSystemVersion);
				client.DefaultRequestHeaders.Add("X-BuildVersionString", AppInfo.DisplayVersion);
				client.DefaultRequestHeaders.Add("X-BuildNumber", AppInfo.DisplayRevision);

				// Completing on headers lets the body be read as a stream in chunks instead of
				// being buffered whole.
				using (var response = await client.GetAsync(url, HttpCompletionOption.ResponseHeadersRead, token))
				{
					if (!response.IsSuccessStatusCode)
						throw new System.Exception($"The download returned with HTTP status code {(int)response.StatusCode}");

					using (var responseContent = response.Content)
					{
						var totalBytes = responseContent.Headers.ContentLength.HasValue ? responseContent.Headers.ContentLength.Value : -1;

						using (var responseStream = await responseContent.ReadAsStreamAsync())
						{
							var totalRead = 0L;
							var buffer = new byte[client.MaxResponseContentBufferSize];
							var moreToRead = true;

							do
							{
								token.ThrowIfCancellationRequested();

								var numRead = await responseStream.ReadAsync(buffer, 0, buffer.Length, token);

								if (numRead == 0)
								{
									moreToRead = false;
								}
								else
								{
									outputStream.Write(buffer, 0, numRead);
									totalRead += numRead;
								}

								// Also runs after the final zero-byte read, so a finished download
								// reports its full count twice; for example, a 250,000-byte body
								// with Content-Length ends with two calls of (250000, 250000).
								progressHandler(totalRead, totalBytes);

							} while (moreToRead);
						}
					}
				}
			}
		}

		/// <summary>
		/// Failures are logged and passed on, so the caller keeps the events for the next upload.
		/// </summary>
		public static async Task UploadTrackedEvents(JSONArray trackedEvents)
		{
			try
			{
				var request = new APIRequest(HTTPMethod.PUT, "/v1/tracked-events")
				.WithBody(() => new HTTPRequest.Body(trackedEvents.ToBytes(), "application/json"));

				await ProcessResult(await request.ExecuteRawAsync());
			}
			catch (Exception ex)
			{
				Log.Error("Couldn't upload playback tracking events.", ex);
				throw;
			}
		}

		/// <summary>
		/// IDs not ending in .m4a or .mp3, in any letter case, get ".local" appended, so "abc"
		/// becomes "abc.local". Exceptions are logged and swallowed, and the result is not passed
		/// through ProcessResult.
		/// </summary>
		public static async Task UploadPlaybackEvent(Models.IAudioMedia media)
		{
			var mediaID = media.ID;
			if (!mediaID.ToUpper().EndsWith(".M4A") && !mediaID.ToUpper().EndsWith(".MP3"))
				mediaID += ".local";

			try
			{
				var request = new APIRequest(HTTPMethod.PUT, "/v1/songs/" + mediaID + "/playback");
				await request.ExecuteRawAsync();
			}
			catch (Exception ex)
			{
				Log.Error("Couldn't upload playback event.", ex);
			}
		}

		/// <summary>
		/// Posts the five fields as a JSON object; failures, including error results raised through
		/// ProcessResult, are logged and rethrown.
		/// </summary>
		public static async Task SendContactMessage(string name, string email, string company, string store, string message)
		{
			try
			{
				var request = new APIRequest(HTTPMethod.POST, "/v1/enquiry")
				.WithBody(() =>
				{
					var json = new JSONObject();
					json.SetString("Name", name);
					json.SetString("Email", email);
					json.SetString("Company", company);
					json.SetString("Store", store);
					json.SetString("Message", message);

					return new HTTPRequest.Body(json.ToBytes(), "application/json");
				});

				await ProcessResult(await request.ExecuteRawAsync());
			}
			catch (Exception ex)
			{
				Log.Error("Couldn't send contact message.", ex);
				throw;
			}
		}

		/// <summary>
		/// Returns an already completed task. Errors become a FriendlyError carrying the error
		/// code. A 401 uses the body's "description", which falls back to "Unknown error" when
		/// absent, and a status of 500 or above gets a service-unavailable message.
		/// </summary>
		static Task<T> ProcessResult<T>(HTTPResult<T> result)
		{
			var tcs = new TaskCompletionSource<T>();

			if (result.Error != null)
			{
				var code = result.Error.Code;
				string message = "An error occurred.";
				string detail = null;

				if (code == (int)HttpStatusCode.Unauthorized)
					message = (result.Body as JSONObject)?.GetString("description");
				else if (code == -1001) // HttpStatusCode.RequestTimeout doesn't handle timeout
					message = "The connection timed out. Please check your internet connection before trying again.";
				else if (result.Response != null && (int)result.Response.StatusCode >= 500)
					message = "The service is unavailable. Please try again later.";

				tcs.TrySetException(new FriendlyError(message, detail, code));
			}
			else
				tcs.TrySetResult(result.Body);

			return tcs.Task;
		}
	}
}
