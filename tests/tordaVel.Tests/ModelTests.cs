/*
 * Checks the model layer against the local API server that the shared fixture runs. Signing in
 * builds a `User` from the service's reply, and a bad password raises the service's error. A
 * remembered user and its login time are read back after the settings store is re-initialised.
 * Playlists are built from the service's JSON, and a compressor preset is picked from the stored
 * key. `User` and `Settings` are static state shared by every test in the collection, so tests
 * that change them put them back in `finally` blocks.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using tordaVel.Models;
using WelbeBex.Xplat;
using Xunit;

namespace tordaVel.Tests
{
	/// <summary>
	/// xUnit runs the test classes of one collection one after another and hands them the same
	/// fixture instance, so these tests never touch the static user and settings state at the same
	/// moment.
	/// </summary>
	[Collection(ApiServerCollection.Name)]
	public class ModelTests
	{
		readonly ApiServerFixture api;

		public ModelTests(ApiServerFixture api)
		{
			this.api = api;
		}

		[Fact]
		public async Task SignInBuildsTheUserFromTheServiceAndAWrongPasswordFailsWithItsMessage()
		{
			var user = await User.Authenticate(ApiServerFixture.Username, ApiServerFixture.Password);

			Assert.Equal(101, user.ID);
			Assert.Equal(ApiServerFixture.Username, user.Username);
			Assert.Equal("Dana Reyes", user.FullName);
			Assert.Equal("dana@corner-cafe.example", user.EmailAddress);
			Assert.Equal("+44 20 7946 0101", user.Phone);
			Assert.Equal("Corner Cafe Group", user.Client.Name);
			Assert.Equal(30, user.Client.MaximumUserCredentialCacheDays);
			Assert.Equal("Counter PC", user.License.DisplayName);
			Assert.True(user.License.Store.JukeboxEnabled);
			Assert.Equal(new[] { "Morning", "Evening", "Advertising" }, user.Subscription.PlaylistCategories);
			Assert.Equal(new[] { "gentle", "busy-room" }, user.AudioCompressorSettings.Select(preset => preset.Key));
			Assert.Equal("Busy room", user.AudioCompressorSettings[1].AppSettingsLabel);
			// The login time stays empty until the user is passed to `SetAuthenticatedUser`, as
			// the next test shows.
			Assert.Null(user.LastSuccessfulLogin);

			// A rejected sign-in surfaces as a `FriendlyError` that carries the HTTP status and
			// the message sent by the service.
			var error = await Assert.ThrowsAsync<FriendlyError>(() => User.Authenticate(ApiServerFixture.Username, "wrong"));
			Assert.Equal(401, error.Code);
			Assert.Equal("The e-mail address or password you entered is incorrect.", error.Message);
		}

		[Fact]
		public async Task TheRememberedUserSurvivesARestartKeepsItsLoginTimeOfflineAndOutlivesSignOutUnlikeTheCredentials()
		{
			var user = await User.Authenticate(ApiServerFixture.Username, ApiServerFixture.Password);
			try
			{
				// With `remember: true` the user is stored and stamped with the current time,
				// hence the one-minute window below.
				User.SetAuthenticatedUser(user, remember: true);
				var signedIn = user.LastSuccessfulLogin.Value;
				Assert.True(DateTimeOffset.Now - signedIn < TimeSpan.FromMinutes(1));

				// A new settings store, as after a restart.
				Bootstrapper.Init(new Bootstrapper.Configuration { HostInfo = Bootstrapper.HostInfo });
				// `CachedUser` is read back from the new store, so it is rebuilt from what was
				// persisted, not taken from the object above.
				var cached = User.CachedUser;
				Assert.Equal(101, cached.ID);
				Assert.Equal(ApiServerFixture.Username, cached.Username);
				Assert.Equal(30, cached.Client.MaximumUserCredentialCacheDays);
				Assert.True(cached.License.Store.JukeboxEnabled);
				Assert.Equal(signedIn, cached.LastSuccessfulLogin);
				// Offline, only the password the service accepted signs the cached user in.
				Assert.True(cached.IsPassword(ApiServerFixture.Password));
				Assert.False(cached.IsPassword("wrong"));

				// Signing in offline with the cached user must not renew its login time.
				User.SetAuthenticatedUser(cached, remember: false);
				Assert.Same(cached, User.AuthenticatedUser);
				// The timestamp is still the first one, so setting an already-cached user with
				// `remember: false` does not stamp it again.
				Assert.Equal(signedIn, User.CachedUser.LastSuccessfulLogin);

				// Signing out leaves nothing to sign back in with, but remembers whose library it is.
				User.SetAuthenticatedUser(null, remember: false);
				Assert.Null(User.AuthenticatedUser);
				Assert.Equal(101, User.CachedUser.ID);
				Assert.Null(Settings.Username);
				Assert.Null(Settings.Password);
			}
			finally
			{
				// Signing out cleared the stored credentials, so they are written back to leave
				// the shared settings as the fixture left them.
				Settings.Username = ApiServerFixture.Username;
				Settings.Password = ApiServerFixture.Password;
			}
		}

		[Fact]
		public void SubscriptionPlaylistsAreCreatedFromTheServicesPlaylists()
		{
			JSONArray body;
			using (var client = new WebClient())
			{
				// HTTP Basic authentication sends the Base64 of the UTF-8 text
				// `username:password`.
				client.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(ApiServerFixture.Username + ":" + ApiServerFixture.Password));
				body = JSONArray.Parse(client.DownloadData(BuildConfig.APIBaseURL + "/v1/playlists"), Encoding.UTF8);
			}
			// `ToDictionary` throws on a repeated key, so this line also requires every playlist
			// key from the service to be unique.
			var playlists = body.AsObjects().Select(SubscriptionPlaylist.Create).ToDictionary(playlist => playlist.Key);

			var morning = playlists["morning-calm"];
			Assert.IsNotType<AdvertisementsPlaylist>(morning);
			Assert.Equal(MediaSource.Subscription, morning.Source);
			Assert.Equal("Morning Calm", morning.Name);
			Assert.Equal(1, morning.SortOrder);
			Assert.False(morning.IsAggregate);
			Assert.True(morning.HasItems);
			Assert.Equal(new[] { "morning-light.mp3", "quiet-harbour.mp3" }, morning.Items.Select(item => item.ID));
			var song = Assert.IsType<UndownloadedSubscriptionSong>(morning.Items[0]);
			Assert.Equal("The Lanterns", song.Artist);
			Assert.Equal(new[] { "Acoustic", "Folk" }, song.Genres);
			// A song that has only been described by the service, not downloaded, cannot be played
			// yet.
			Assert.False(song.IsPlayable);
			using (var md5 = MD5.Create())
			{
				var hash = md5.ComputeHash(File.ReadAllBytes(Path.Combine(api.DataFolder, "Audio", "morning-light.mp3")));
				// `BitConverter.ToString` gives upper-case pairs joined by dashes, such as
				// "0A-1B". Removing the dashes and lower-casing turns that into "0a1b", the form
				// `FileHash` is compared in.
				Assert.Equal(BitConverter.ToString(hash).Replace("-", "").ToLower(), song.FileHash);
			}

			Assert.True(playlists["all-day"].IsAggregate);

			// `SubscriptionPlaylist.Create` chooses the advertisements type for this entry, and
			// its items come out as advertisements.
			var ads = Assert.IsType<AdvertisementsPlaylist>(playlists["store-ads"]);
			Assert.Equal(MediaSource.Advertisement, ads.Source);
			var ad = Assert.IsType<UndownloadedSubscriptionAdvertisement>(Assert.Single(ads.Items));
			Assert.True(ad.IsAdvertisement);
			Assert.Equal("Weekend Offer", ad.Title);
		}

		[Fact]
		public void ACustomPlaylistKeepsTheItemsItIsCreatedWith()
		{
			var json = new JSONObject();
			// The song is built from a JSON object that has only its URL.
			json.SetString("url", BuildConfig.APIBaseURL + "/v1/songs/city-walk.mp3");
			var song = new UndownloadedSubscriptionSong(json);

			var playlist = new CustomPlaylist("mine", "Mine", new[] { song });
			Assert.Same(song, Assert.Single(playlist.Items));
		}

		[Fact]
		public async Task TheCurrentCompressorPresetIsTheStoredOneOfTheUserElseThePlayerDefault()
		{
			var user = await User.Authenticate(ApiServerFixture.Username, ApiServerFixture.Password);
			User.SetAuthenticatedUser(user, remember: false);
			try
			{
				Settings.AudioCompressorSettingsKey = "busy-room";
				Assert.Same(user.AudioCompressorSettings[1], AudioCompressorSettings.Current);

				// A key that matches none of the user's presets falls back to the player's default
				// preset.
				Settings.AudioCompressorSettingsKey = "gone";
				Assert.Same(AudioCompressorSettings.PlayerDefault, AudioCompressorSettings.Current);
			}
			finally
			{
				// Clearing the key leaves later tests with no stored preset.
				Settings.AudioCompressorSettingsKey = null;
			}
		}
	}
}
