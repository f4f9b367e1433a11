using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using tordaVel.API.Models;
using tordaVel.Models;
using WelbeBex.Xplat;
using Xunit;

namespace tordaVel.Tests
{
	/// <summary>
	/// Joining the collection makes xUnit pass in the shared fixture, whose constructor has already
	/// started the server and stored the sample user's credentials.
	/// </summary>
	[Collection(ApiServerCollection.Name)]
	public class ApiTests
	{
		readonly ApiServerFixture api;

		public ApiTests(ApiServerFixture api)
		{
			this.api = api;
		}

		[Fact]
		public async Task UpdateCheckComparesTheBuildVersionWithTheService()
		{
			var versions = Path.Combine(api.DataFolder, "versions.json");
			var sample = File.ReadAllText(versions);
			try
			{
				// A minimum version of 99.0 makes the client answer Upgrade; with the minimum at
				// 0.1 but the latest still at 99.0, it answers Warning.
				File.WriteAllText(versions, "{ \"minimumVersion\": \"99.0\", \"latestVersion\": \"99.0\" }");
				Assert.Equal("Upgrade", (await HTTPClient.GetUpdateInfo()).GetString("action"));

				File.WriteAllText(versions, "{ \"minimumVersion\": \"0.1\", \"latestVersion\": \"99.0\" }");
				Assert.Equal("Warning", (await HTTPClient.GetUpdateInfo()).GetString("action"));
			}
			finally
			{
				// The file is restored even when an assertion fails, because the data folder is
				// shared with the tests that follow.
				File.WriteAllText(versions, sample);
			}
		}

		[Fact]
		public async Task ContactMessageArrives()
		{
			await HTTPClient.SendContactMessage("Dana Reyes", "dana@corner-cafe.example", "Corner Cafe Group", "High Street", "The music stopped at noon.");

			// Last() is used because earlier tests may already have posted enquiries; the username
			// check shows that the call sends the credentials the fixture stored.
			var enquiry = api.Server.Enquiries.Last();
			Assert.Equal(ApiServerFixture.Username, (string)enquiry["username"]);
			Assert.Equal("Dana Reyes", (string)enquiry["Name"]);
			Assert.Equal("dana@corner-cafe.example", (string)enquiry["Email"]);
			Assert.Equal("Corner Cafe Group", (string)enquiry["Company"]);
			Assert.Equal("High Street", (string)enquiry["Store"]);
			Assert.Equal("The music stopped at noon.", (string)enquiry["Message"]);
		}

		[Fact]
		public async Task TrackedEventsAndPlaybackEventsArrive()
		{
			var trackedEvent = new JSONObject();
			trackedEvent.SetString("type", "skipped");
			trackedEvent.SetString("songID", "city-walk.mp3");
			var trackedEvents = new JSONArray();
			trackedEvents.AddObject(trackedEvent);
			await HTTPClient.UploadTrackedEvents(trackedEvents);

			var received = api.Server.TrackedEvents.Last();
			Assert.Equal("skipped", (string)received["type"]);
			Assert.Equal("city-walk.mp3", (string)received["songID"]);

			// IDs without an .mp3 or .m4a extension are reported with ".local" appended.
			await HTTPClient.UploadPlaybackEvent(Song("city-walk.mp3"));
			await HTTPClient.UploadPlaybackEvent(Song("Jingle.M4A"));
			await HTTPClient.UploadPlaybackEvent(Song("voice-over.wav"));
			// Reverse, Take(3), Reverse keeps the last three playback events in their order;
			// "Jingle.M4A" shows that the extension matches in any case.
			Assert.Equal(new[] { "city-walk.mp3", "Jingle.M4A", "voice-over.wav.local" },
				api.Server.PlaybackEvents.Reverse().Take(3).Reverse().Select(e => (string)e["songID"]));
		}

		[Fact]
		public async Task AnEventTrackedDuringAnUploadGoesWithTheNextUpload()
		{
			var statistics = StatisticsManager.Instance;
			// The events file loads in the background (here it fails for want of the WPF App); until
			// then events are not kept.
			await Task.Delay(500);
			// Only events recorded after this count belong to this test.
			var sent = api.Server.TrackedEvents.Count;

			// night-drive is tracked just after the first upload starts, while that upload may
			// still be running; the last two recorded events must be the two songs in order, so
			// the second song is neither lost nor sent ahead of the first.
			statistics.TrackMediaPlayback(Song("city-walk.mp3"));
			statistics.UploadTrackedEvents();
			statistics.TrackMediaPlayback(Song("night-drive.mp3"));
			await Task.Delay(1000);
			statistics.UploadTrackedEvents();
			await Task.Delay(1000);

			Assert.Equal(new[] { "city-walk.mp3", "night-drive.mp3" }, api.Server.TrackedEvents.Skip(sent).Reverse().Take(2).Reverse().Select(e => (string)e["data"]));
		}

		[Fact]
		public async Task FailedContactMessageAndEventUploadReachTheCaller()
		{
			try
			{
				// With this password the server answers 401.
				Settings.Password = "expired";
				var enquiries = api.Server.Enquiries.Count;

				// The failure arrives as a FriendlyError carrying the HTTP status in Code, and the
				// unchanged count shows that the server kept nothing.
				var error = await Assert.ThrowsAsync<FriendlyError>(() => HTTPClient.SendContactMessage("Dana", "dana@corner-cafe.example", null, null, "Hello"));
				Assert.Equal(401, error.Code);
				Assert.Equal(enquiries, api.Server.Enquiries.Count);

				// Even an empty event list gets the 401.
				error = await Assert.ThrowsAsync<FriendlyError>(() => HTTPClient.UploadTrackedEvents(new JSONArray()));
				Assert.Equal(401, error.Code);
			}
			finally
			{
				Settings.Password = ApiServerFixture.Password;
			}
		}

		[Fact]
		public async Task MediaDownloadWritesTheFileAndReportsProgress()
		{
			var expected = File.ReadAllBytes(Path.Combine(api.DataFolder, "Audio", "night-drive.mp3"));
			// GetTempFileName creates an empty file, and the finally block deletes it.
			var path = Path.GetTempFileName();
			var progress = new System.Collections.Generic.List<(long current, long total)>();
			try
			{
				using (var file = new FileStream(path, FileMode.Create))
					await HTTPClient.DownloadMedia("night-drive.mp3", file, CancellationToken.None, (current, total) => progress.Add((current, total)));

				Assert.Equal(expected, File.ReadAllBytes(path));
				// Every progress report carries the full length as total, and the last one has
				// reached it.
				Assert.All(progress, p => Assert.Equal(expected.Length, p.total));
				Assert.Equal(expected.Length, progress.Last().current);

				// ThrowsAsync<Exception> matches only the exact type Exception; the missing file's
				// message carries the 404 status.
				var error = await Assert.ThrowsAsync<Exception>(() =>
				{
					using (var file = new FileStream(path, FileMode.Create))
						return HTTPClient.DownloadMedia("missing.mp3", file, CancellationToken.None, (current, total) => { });
				});
				Assert.Contains("404", error.Message);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public async Task JukeboxRequestsComeInAndUpcomingSongsArePublished()
		{
			// The request is posted straight to the server's v2 endpoint for this device, without
			// going through the program, so that GetRequestedSongsAsync has something to fetch;
			// Assert.Single expects exactly this one request.
			using (var client = new WebClient())
			{
				client.Headers[HttpRequestHeader.ContentType] = "application/json";
				client.UploadString(BuildConfig.APIV2BaseURL + "/devices/" + Settings.DeviceID + "/jukebox-requests", "{ \"songID\": \"city-walk.mp3\", \"userID\": 42 }");
			}

			var requests = await JukeboxBroker.GetRequestedSongsAsync();
			var request = Assert.Single(requests);
			Assert.Equal("city-walk.mp3", request.SongID);
			Assert.Equal(42, request.UserID);

			await JukeboxBroker.SetUpcomingSongsAsync(new[]
			{
				new UpcomingSong { SongID = "city-walk.mp3", PlaylistName = "Jukebox request", JukeboxSongRequestID = request.ID },
				new UpcomingSong { SongID = "night-drive.mp3", PlaylistName = "Late Shift" },
			});
			// The server keeps the list published for each device ID; the song without a request
			// is sent with a null jukeboxSongRequestID.
			var upcoming = api.Server.UpcomingSongs[Settings.DeviceID];
			Assert.Equal(new[] { "city-walk.mp3", "night-drive.mp3" }, upcoming.Select(s => (string)s["songID"]));
			Assert.Equal("Late Shift", (string)upcoming[1]["playlistName"]);
			Assert.Equal(request.ID, (int?)upcoming[0]["jukeboxSongRequestID"]);
			Assert.Null((int?)upcoming[1]["jukeboxSongRequestID"]);
		}

		/// <summary>
		/// Only a URL is given; the playback test shows that the reported ID is the file name at
		/// the end of this URL.
		/// </summary>
		static IAudioMedia Song(string fileName)
		{
			var json = new JSONObject();
			json.SetString("url", BuildConfig.APIBaseURL + "/v1/songs/" + fileName);
			return new UndownloadedSubscriptionSong(json);
		}
	}
}
