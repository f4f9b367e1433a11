using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using tordaVel.Audio;
using tordaVel.Models;
using tordaVel.Resx;
using Xunit;

namespace tordaVel.Tests
{
	/// <summary>
	/// PlaybackManager's rules with the stand-in audio device, signed in as the sample client
	/// without adverts: adverts, Play All and favourites go through the library database, which
	/// needs the WPF App, so they are left to reading. Each step pauses at once, so that the short
	/// sample tracks don't run on to the next by themselves.
	/// </summary>
	[Collection(ApiServerCollection.Name)]
	public class PlaybackTests
	{
		readonly ApiServerFixture api;

		public PlaybackTests(ApiServerFixture api)
		{
			this.api = api;
		}

		/// <summary>
		/// A downloaded song of the sample data (the program's own downloaded media need the WPF App
		/// for their folder).
		/// </summary>
		class Track : IAudioMedia
		{
			public Track(string folder, string fileName, bool isPlayable = true)
			{
				ID = fileName;
				Title = fileName;
				URL = new Uri(Path.Combine(folder, "Audio", fileName));
				Duration = TimeSpan.FromSeconds(2);
				IsPlayable = isPlayable;
			}

			public string ID { get; set; }
			public Uri URL { get; set; }
			public string Title { get; set; }
			public TimeSpan Duration { get; set; }
			public float VolumeOffset { get; set; }
			public float AdjustedVolume => 1f;
			public int PlaylistTrack => 0;
			public bool IsAdvertisement => false;
			public bool IsPlayable { get; }
		}

		/// <summary>
		/// Signs in the sample user without adverts, with its store's jukebox switched off so that
		/// no jukebox sync runs in the background of these tests.
		/// </summary>
		async Task SignIn()
		{
			var users = Path.Combine(api.DataFolder, "users.json");
			var sample = File.ReadAllText(users);
			var changed = sample.Replace("\"displayName\": \"Shop floor\" }", "\"displayName\": \"Shop floor\", \"store\": { \"jukeboxEnabled\": false } }");
			Assert.NotEqual(sample, changed);
			File.WriteAllText(users, changed);
			try
			{
				User.SetAuthenticatedUser(await User.Authenticate("sam@bookshop.example", "north-7"), remember: false);
			}
			finally
			{
				File.WriteAllText(users, sample);
			}
			// The main window does this once at start-up.
			if (AudioManager.Instance.CurrentDevice == null)
				AudioManager.Instance.Initialise();
			Settings.RepeatEnabled = false;
			Settings.ShuffleEnabled = false;
			Settings.CrossFadingEnabled = false;
			Settings.AudioCompressorSettingsKey = null;
		}

		Track[] Tracks(params string[] fileNames) => fileNames.Select(name => new Track(api.DataFolder, name)).ToArray();

		static string Step(Action action)
		{
			action();
			PlaybackManager.Instance.Pause();
			return PlaybackManager.Instance.CurrentMedia?.ID;
		}

		[Fact]
		public async Task PlaysInOrderFromTheChosenItemAndWrapsBothWaysInRepeat()
		{
			await SignIn();
			Settings.AudioCompressorSettingsKey = "quiet-shop";
			var manager = PlaybackManager.Instance;
			var tracks = Tracks("morning-light.mp3", "city-walk.mp3", "night-drive.mp3");
			var playlist = new NowPlayingPlaylist("Late Shift", tracks, repeatEnabled: true);

			Assert.Equal("morning-light.mp3", Step(() => manager.PlayPlaylist(playlist)));
			Assert.False(manager.IsPlaying);
			Assert.Equal(3, manager.PlaybackItemCount);
			Assert.Equal(0, manager.PlaybackItemIndex);
			Assert.Equal("city-walk.mp3", Step(manager.Next));
			Assert.Equal("night-drive.mp3", Step(manager.Next));
			Assert.Equal("morning-light.mp3", Step(manager.Next));
			Assert.Equal("night-drive.mp3", Step(manager.Previous));
			Assert.Equal("city-walk.mp3", Step(manager.Previous));
			Assert.Equal("night-drive.mp3", Step(() => manager.PlayPlaylist(playlist, tracks[2])));
			Assert.Same(playlist, manager.CurrentPlaylist);

			// Play applies the user's preset that the settings chose.
			var preset = User.AuthenticatedUser.AudioCompressorSettings.Single();
			var values = new[] { preset.Threshold, preset.Ratio, preset.Attack, preset.Release, preset.OutputGain };
			foreach (CompressorSetting setting in Enum.GetValues(typeof(CompressorSetting)))
				Assert.Equal(values[(int)setting], manager.Compressor.GetValue(setting), 3);
		}

		[Fact]
		public async Task ShufflePlaysEveryItemOnceBeforeRepeating()
		{
			await SignIn();
			var manager = PlaybackManager.Instance;
			var tracks = Tracks("morning-light.mp3", "city-walk.mp3", "night-drive.mp3", "quiet-harbour.mp3");
			var playlist = new NowPlayingPlaylist("All Day", tracks, repeatEnabled: true, shuffleEnabled: true);

			var played = new List<string> { Step(() => manager.PlayPlaylist(playlist)) };
			Assert.True(manager.IsShuffleModeActive);
			for (var i = 1; i < tracks.Length; i++)
				played.Add(Step(manager.Next));

			Assert.Equal(tracks.Select(track => track.ID).OrderBy(id => id), played.OrderBy(id => id));
			Assert.Equal(played[0], Step(manager.Next));
		}

		[Fact]
		public async Task UnplayableItemsArePassedOverAndTheThirdInARowOrAnEmptyPlaylistStopsWithAnError()
		{
			await SignIn();
			var manager = PlaybackManager.Instance;
			var errors = new List<string>();
			EventHandler<ErrorEventArgs> onError = (sender, e) => errors.Add(e.Message);
			manager.PlaybackError += onError;
			try
			{
				var missing = new Track(api.DataFolder, "missing.mp3", isPlayable: false);
				var tracks = Tracks("morning-light.mp3", "city-walk.mp3");
				var playlist = new NowPlayingPlaylist("Morning Calm", new IAudioMedia[] { tracks[0], missing, tracks[1] }, repeatEnabled: true);

				Assert.Equal("morning-light.mp3", Step(() => manager.PlayPlaylist(playlist)));
				Assert.Equal("city-walk.mp3", Step(manager.Next));
				Assert.Empty(errors);

				// Each unplayable start tells the user and moves on; a play between failures starts the
				// count again.
				var invalidMedia = string.Format(Resources.PlaybackErrorAlertMessageInvalidMedia, "missing.mp3");
				for (var i = 0; i < 3; i++)
					Assert.Equal("morning-light.mp3", Step(() => manager.PlayPlaylist(playlist, missing)));
				Assert.Equal(new[] { invalidMedia, invalidMedia, invalidMedia }, errors);

				// The third in a row stops playback and leaves no player behind.
				errors.Clear();
				var stuck = new NowPlayingPlaylist("Stuck", new IAudioMedia[] { missing, tracks[0] }, repeatEnabled: true);
				Step(() => manager.PlayPlaylist(stuck));
				Assert.Equal(new[] { invalidMedia, invalidMedia, Resources.PlaybackErrorAlertMessageInvalidPlaylist }, errors);
				Assert.False(manager.HasPlayer);

				errors.Clear();
				Step(() => manager.PlayPlaylist(new NowPlayingPlaylist("Empty", new IAudioMedia[0])));
				Assert.Equal(new[] { Resources.PlaybackErrorAlertMessageInvalidPlaylist }, errors);
				Assert.Same(stuck, manager.CurrentPlaylist);
			}
			finally
			{
				manager.PlaybackError -= onError;
			}
		}

		[Fact]
		public async Task WithCrossfadingANextItemThatCannotBeOpenedIsReportedAndTheCurrentOnePlays()
		{
			await SignIn();
			Settings.CrossFadingEnabled = true;
			var manager = PlaybackManager.Instance;
			var errors = new List<string>();
			EventHandler<ErrorEventArgs> onError = (sender, e) => errors.Add(e.Message);
			manager.PlaybackError += onError;
			try
			{
				// The second item counts as playable, but its file is gone, so no player can be queued
				// for it.
				var gone = new Track(api.DataFolder, "missing.mp3");
				var playlist = new NowPlayingPlaylist("Crossfade", new IAudioMedia[] { Tracks("morning-light.mp3")[0], gone }, repeatEnabled: true);

				Assert.Equal("morning-light.mp3", Step(() => manager.PlayPlaylist(playlist)));
				Assert.Single(errors);
			}
			finally
			{
				manager.PlaybackError -= onError;
			}
		}
	}
}
