using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

using tordaVel.API.Models;
using tordaVel.Audio;
using tordaVel.Models;

using WelbeBex.Xplat;

namespace tordaVel
{
	public class PlaybackManager
	{
		#region Public inner classes
		public class CompressorManager
		{
			/// <summary>
			/// Keeps both players in the same compressor state so a crossfade doesn't change the
			/// sound partway through.
			/// </summary>
			public bool Active { get { return instance.currentPlayer?.CompressorEnabled ?? false; } set { if (instance.currentPlayer != null) { instance.currentPlayer.CompressorEnabled = value; }; if (instance.queuedPlayer != null) { instance.queuedPlayer.CompressorEnabled = value; }; } }

			public float GetNativeDefaultValue(CompressorSetting setting) => instance.currentPlayer?.GetCompressorSettingDefaultValue(setting) ?? 0;

			public (float min, float max) GetNativeValueRange(CompressorSetting setting)
			{
				// Without a player, the range is (0, 0).
				if (instance.currentPlayer == null) { return (0, 0); }

				//  Convert the Tuple<,> returned by the player into a tuple that the rest of the app can deal with...
				var range = instance.currentPlayer.GetCompressorSettingValueRange(setting);
				return (range.Item1, range.Item2);
			}
			public float GetNativeValue(CompressorSetting setting) => instance.currentPlayer?.GetCompressorSettingValue(setting) ?? 0;

			public float GetValue(CompressorSetting setting)
			{
				var player = instance.currentPlayer;
				if (player == null) { return 0; }

				var nativeValue = player.GetCompressorSettingValue(setting);
				var nativeRange = player.GetCompressorSettingValueRange(setting);
				var appValue = CompressorSettingConverter.NativeToApp(nativeValue, nativeRange);
				return appValue;
			}

			public void ApplyValue(CompressorSetting setting, float value)
			{
				var player = instance.currentPlayer;
				if (player == null) { return; }

				// App values are normalised to 0–1 and converted to the range of the current
				// player.
				var appValue = value.Clamp(0, 1);
				var nativeRange = player.GetCompressorSettingValueRange(setting);
				var nativeValue = CompressorSettingConverter.AppToNative(appValue, nativeRange);
				player.ApplyCompressorSettingValue(setting, nativeValue);
				// Uses the current player's range for the queued player too.
				instance.queuedPlayer?.ApplyCompressorSettingValue(setting, nativeValue);
			}
		}

		public class PlaybackStateChangedEventArgs : EventArgs
		{
			public PlaybackStateChangedEventArgs(IPlaylist playlist, IAudioMedia media, bool viaJukeboxRequest)
			{
				Playlist = playlist;
				Media = media;
				ViaJukeboxRequest = viaJukeboxRequest;
			}

			public IPlaylist Playlist { get; private set; }
			public IAudioMedia Media { get; private set; }
			public bool ViaJukeboxRequest { get; private set; }

		}
		public class PositionChangedEventArgs : PlaybackStateChangedEventArgs
		{
			public PositionChangedEventArgs(IPlaylist playlist, IAudioMedia media, TimeSpan position) : base(playlist, media, viaJukeboxRequest: false)
			{
				Position = position;
			}

			public TimeSpan Position { get; private set; }
		}
		#endregion

		#region Private inner classes
		class PlaybackItem
		{
			/// <summary>
			/// Normal playlist items have no jukebox request ID.
			/// </summary>
			public PlaybackItem(IAudioMedia media) : this(media, jukeboxRequestID: default(int?)) {  }
			public PlaybackItem(IAudioMedia media, int? jukeboxRequestID)
			{
				Media = media;
				JukeboxRequestID = jukeboxRequestID;
			}

			public IAudioMedia Media { get; private set; }
			public int? JukeboxRequestID { get; private set; }
			public bool ViaJukeboxRequest => JukeboxRequestID != null;

			public override string ToString() => $"<{Media.ID}> '{Media.Title}'";
		}
		#endregion

		#region Singleton
		/// <summary>
		/// A single instance. The constructor starts the 250 ms state-polling timer for the life of
		/// the app.
		/// </summary>
		private static readonly PlaybackManager instance = new PlaybackManager();
		public static PlaybackManager Instance => instance;
		#endregion

		#region Fields, accessors & methods
		#region Playback & player management
		private Timer playbackTimer = null;
		private bool isFirstPlayback = true;
		private NowPlayingPlaylist currentPlaylist = null;
		private readonly CompressorManager compressor = new CompressorManager();

		private List<PlaybackItem> unshuffledItems = null;
		private List<PlaybackItem> shuffledItems = null;
		private readonly OrderedDictionary<string, PlaybackItem> requestedSongs = new OrderedDictionary<string, PlaybackItem>();

		private PlaybackItem currentPlaybackItem = null;
		private PlaybackItem queuedPlaybackItem = null;

		private PlaybackItem lastPlaybackSongBeforeAdvertisement = null;
		private PlaybackItem lastPlaylistPlaybackSongBeforeJukeboxRequest = null;

		private Player currentPlayer = null;
		private Player queuedPlayer = null;

		private bool isNativePlayerPlaying = false;
		private int invalidMediaCount = 0;
		private int invalidDecodeCount = 0;

		private int songsPlayedSinceAdvertisement = 0;
		private int nextAdvertisementIndexToPlay = 0;

		private bool trackEndingPublishExecuted = false;

		PlaybackManager()
		{
			playbackTimer = new Timer(250.0)
			{
				AutoReset = true
			};
			playbackTimer.Elapsed += OnPlaybackTimerFired;
			playbackTimer.Start();
		}

		List<PlaybackItem> ActiveItems => IsShuffleModeActive ? shuffledItems : unshuffledItems;
		/// <summary>
		/// Constructs the playable items (unshuffled & shuffled) for the given playlist.
		/// <para />
		/// All songs from the given playlist are placed in 'unshuffled'. The 'shuffled' collection is the items from the given
		/// playlist, randomly shuffled, with the addition of any favourited songs. These items, if any, are inserted into
		/// the shuffled collection, so that they will be repeated a number of times throughout the playlist (halfway apart, barring overflow).
		/// </summary>
		private (List<PlaybackItem> unshuffled, List<PlaybackItem> shuffled) BuildPlayableItems(NowPlayingPlaylist playlist)
		{
			//  The 'unshuffled' playback items simply contain the playlist media items shown in the app...
			var unshuffled = playlist.Items.Select(media => new PlaybackItem(media)).ToList();

			//  The 'shuffled' playback items are the same, but randomly shuffled, and may contain repeats of favourite songs...
			var shuffled = unshuffled.Shuffled().ToList();

			//  If the playlist contains favourites, add the favourite songs multiple times, halfway apart (barring overflow)...
			if (playlist.IncludeFavourites && FavouritesPlaylist.Instance.Items.Count > 0)
			{
				//  Order matters here because playlist media isn't distinct by content, but by ID - so changes to the favourites playlist
				//  won't necessarily be reflected in the currently playing playlist...
				var shufflableFavourites = new List<PlaybackItem>();
				// Each entry pairs by position with shufflableFavourites. The indexes are worked
				// out against the list before any insertion, so each insert shifts the positions
				// that later entries point at.
				var shufflableFavouritesMatchingFromIndexes = new List<int>();
				for (int i = 0; i < shuffled.Count; i++)
				{
					var item = shuffled[i];
					// Matches by media ID, so a favourite whose content changed after this
					// playlist was built still counts as a favourite here.
					if (FavouritesPlaylist.Instance.ContainsItem(item.Media)) // We're deliberately checking for ID equality, not content equality. See comment above.
					{
						shufflableFavourites.Add(new PlaybackItem(item.Media));

						//  For each favourite found in the shuffled playlist, note its index plus half the playlist length,
						//  so we can re-add it halfway through the shuffled playlist, barring overflow...
						var repeatAddIndex = i + (int)Math.Round(shuffled.Count / 2.0f);
						// Wraps the repeat index back to the front when it runs past the end. For
						// example, with 7 items a favourite at index 5 gets 5 + Math.Round(3.5) =
						// 9, which wraps to 2. Math.Round uses banker's rounding, so 3.5 becomes 4
						// and 2.5 becomes 2.
						if (repeatAddIndex >= shuffled.Count) { repeatAddIndex -= shuffled.Count; }
						shufflableFavouritesMatchingFromIndexes.Add(repeatAddIndex);
					}
				}
				// Inserts in the order the favourites were found. An index equal to the current
				// count appends, and every index is below the original count, so no insert is out
				// of range.
				for (int i = 0; i < shufflableFavourites.Count; i++)
				{
					shuffled.Insert(shufflableFavouritesMatchingFromIndexes[i], shufflableFavourites[i]);
				}
			}

			return (unshuffled: unshuffled, shuffled: shuffled);
		}

		public bool HasPlayer => currentPlayer != null;
		public bool IsPlaying => currentPlayer?.IsPlaying ?? false;
		public bool IsPlayingAdvertisement => CurrentMedia?.IsAdvertisement ?? false;

		public NowPlayingPlaylist CurrentPlaylist
		{
			get { return currentPlaylist; }
			private set
			{
				// A null or empty playlist is ignored, so the previous playlist and items stay in
				// place.
				if (value != null && value.HasItems)
				{
					using (var log = new Log.Group("PlaybackManager.CurrentPlaylist setter", maximumDebugLines: 100))
					{
						//  Cache the playback items once for this playlist. They can be re-shuffled on demand by just re-shuffling the 'shuffled' collection...
						(unshuffledItems, shuffledItems) = BuildPlayableItems(value);
						currentPlaylist = value;

						//  Dump everything for debugging...
						var logItems = new Action<string, List<PlaybackItem>>((name, items) =>
						{
							var linesPerLog = 50;
							var lines = 0;
							var sb = new StringBuilder();
							sb.AppendLine($"{name} items (start):");
							foreach (var item in items)
							{
								sb.AppendLine($"  {item}'");

								lines++;
								if (lines % linesPerLog == 0)
								{
									log.Info(sb);
									sb.Clear();
									sb.AppendLine($"{name} items (more):");
								}
							}
							sb.AppendLine($"{name} items done.");
							log.Info(sb);
						});
						logItems("Unshuffled", unshuffledItems);
						logItems("Shuffled", shuffledItems);
					}
				}
			}
		}

		public IAudioMedia CurrentMedia => currentPlaybackItem?.Media;
		public bool CurrentMediaIsJukeboxRequest => currentPlaybackItem?.ViaJukeboxRequest ?? false;
		public int PlaybackItemIndex
		{
			get {
				// Returns -1 for an empty list, and the last index if the current item isn't
				// found.
				var index = -1;
				foreach (var item in ActiveItems)
				{
					index++;
					if (item == currentPlaybackItem) { return index; }
				}
				return index;
			}
		}
		public int PlaybackItemCount => ActiveItems.Count;
		public TimeSpan CurrentPosition { get; private set; }

		public CompressorManager Compressor => compressor;

		//  Playback modes
		public bool IsTemporaryRepeatModeActive { get; set; }
		public bool IsTemporaryShuffleModeActive { get; set; }

		public bool IsRepeatModeActive => IsTemporaryRepeatModeActive || Settings.RepeatEnabled;
		public bool IsShuffleModeActive => IsTemporaryShuffleModeActive || Settings.ShuffleEnabled;
		#endregion



		/// <summary>
		/// Queues the media in the given playlist, shuffles them according to our own logic, and causes the first item to be played.
		/// 
		/// If the fromMedia parameter is supplied, the first item in the playlist will be that media item instead.
		/// </summary>
		public void PlayPlaylist(NowPlayingPlaylist playlist, IAudioMedia fromMedia = null)
		{
			using (var log = new Log.Group("PlaybackManager.PlayPlaylist()"))
			{
				if (playlist == null || !playlist.HasItems)
				{
					if (playlist == null)
					{
						log.Error($"Playlist is null. Aborting playback & alerting user.");
					}
					else
					{
						log.Error($"Playlist '{playlist.Name}' has no playable items. Aborting playback & alerting user.");
					}
					OnPlaybackError(Strings.PlaybackErrorAlertMessageInvalidPlaylist);
					return;
				}

				//  Check for first playback. If so, call OnFirstPlaybackNative()...
				if (isFirstPlayback)
				{
					log.Info($"This is the first playback since app launch.");
					OnFirstPlaybackNative();
					isFirstPlayback = false;
				}

				// Modes come from the playlist, but the global settings can still force them on.
				IsTemporaryRepeatModeActive = playlist.IsInRepeatMode; log.Info($"Repeat mode(s): Settings.RepeatEnabled = {Settings.RepeatEnabled}, PlaybacManager.IsTemporaryRepeatModeActive = {IsTemporaryRepeatModeActive}");
				IsTemporaryShuffleModeActive = playlist.IsInShuffleMode; log.Info($"Shuffle mode(s): Settings.ShuffleEnabled = {Settings.ShuffleEnabled}, PlaybacManager.IsTemporaryShuffleModeActive = {IsTemporaryShuffleModeActive}");

				CurrentPlaylist = playlist;

				PlaybackItem itemToPlay = null;

				//  Find given Media specified, if there is one...
				if (fromMedia != null)
				{
					log.Info($"fromMedia = {fromMedia} was supplied, so finding first instance of that item in the playlist…");
					foreach (var item in unshuffledItems)
					{
						// Starts from the first match by ID, ignoring case, in unshuffled order.
						if (item.Media.ID.Equals(fromMedia.ID, StringComparison.OrdinalIgnoreCase))
						{
							itemToPlay = item;
							break;
						}
					}
					if (itemToPlay == null)
					{
						log.Warning($"fromMedia = {fromMedia} couldn't be found in the playlist. Why not?");
					}
				}

				//  ...otherwise just start from the… sorted first item in the current playlist...
				if (itemToPlay == null)
				{
					log.Info($"Grabbing first item in playlist for playback.");
					// This uses the active order, so in shuffle mode the start is the first
					// shuffled item.
					itemToPlay = ActiveItems.FirstOrDefault();
				}

				//  Play the chosen item if we have one, otherwise play the library...
				if (itemToPlay != null)
				{
					log.Info($"Starting playback from playbackItem = {itemToPlay}.");
					PlayItem(itemToPlay);
				}
				else
				{
					log.Warning($"Couldn't find any playbackItem - playing library instead.");
					PlayLibrary();
				}
			}
		}

		public void Play()
		{
			using (var log = new Log.Group("PlaybackManager.Play()", maximumDebugLines: 100))
			{
				if (currentPlayer == null)
				{
					log.Info($"No player active - playing the whole library.");
					PlayLibrary();
				}
				else
				{
					//  Apply AudioCompressor settings…
					var compressorEnabled = User.AuthenticatedUser.Client.EnableVolumeLevelling && Settings.VolumeLevellingEnabled;
					compressor.Active = compressorEnabled;
					log.Info($"Playing from existing player. Compressor active: {compressorEnabled}");
					var settings = AudioCompressorSettings.Current;
					compressor.ApplyValue(CompressorSetting.Threshold, settings.Threshold);
					compressor.ApplyValue(CompressorSetting.Ratio, settings.Ratio);
					compressor.ApplyValue(CompressorSetting.Attack, settings.Attack);
					compressor.ApplyValue(CompressorSetting.Release, settings.Release);
					compressor.ApplyValue(CompressorSetting.OutputGain, settings.OutputGain);
					if (compressorEnabled)
					{
						log.Info($"Compressor settings: threshold={settings.Threshold}, ratio={settings.Ratio}, attack={settings.Attack}, release={settings.Release}, output gain={settings.OutputGain}");
					}

					log.Info($"Calling Play() on current audio player.");
					currentPlayer.Play();

					// When playback resumes in the middle of a crossfade, both players have to
					// restart.
					if (Settings.CrossFadingEnabled && currentPlayer.IsFadingOut)
					{
						if (queuedPlayer != null)
						{
							log.Info($"Crossfading is enabled, and the current item is fading out, so calling Play() on the queued audio player.");
							queuedPlayer.Play();
						}
						else
						{
							log.Error($"Crossfading is enabled, and the current item is fading out, but there's no queued audio player. How?");
						}
					}

					OnPlaybackStarted();
				}
			}
		}

		public void Pause()
		{
			using (var log = new Log.Group("PlaybackManager.Pause()", maximumDebugLines: 25))
			{
				var player = currentPlayer;
				if (player != null)
				{
					log.Info($"Pausing current audio player.");
					player.Pause();
				}

				var queued = queuedPlayer;
				if (queued != null)
				{
					log.Info($"Pausing queued audio player.");
					queued.Pause();
				}

				if (player != null)
				{
					OnPlaybackPaused();
				}
				else
				{
					log.Info($"No current audio player to pause.");
				}
			}
		}

		public void TogglePlayPause()
		{
			if (currentPlayer != null && currentPlayer.IsPlaying)
			{
				Pause();
			}
			else
			{
				Play();
			}
		}

		public void Previous()
		{
			using (var log = new Log.Group("PlaybackManager.Previous()", maximumDebugLines: 25))
			{
				if (currentPlayer == null)
				{
					log.Info($"No player active - playing the whole library.");
					PlayLibrary();
				}
				//  If we've only just started playing this song (<4 seconds), skip to the previous item, otherwise restart the current one...
				else if (currentPlayer.Position < TimeSpan.FromSeconds(4.0))
				{
					log.Info($"We've only just started playing this item, so starting playback of the previous item as per other music players.");
					var previousItem = FindPreviousItem();
					if (previousItem != null)
					{
						log.Info($"Found the previous item in this playlist. Playing it.");
						PlayItem(previousItem);
					}
					else
					{
						log.Info($"Couldn't find the previous item in this playlist. First item maybe? Figuring out what to do now…");
						if (IsRepeatModeActive)
						{
							log.Info($"Repeat is active. Play the last item in the playlist.");
							// Wraps to the last item when repeat is on and there is no playable
							// previous item.
							PlayItem(ActiveItems.Last());
						}
						else
						{
							log.Info($"Repeat is not active. Play the library.");
							PlayLibrary();
						}
					}
				}
				else
				{
					log.Info($"Starting current item again.");
					Seek(TimeSpan.Zero);
				}
			}
		}

		public void Next()
		{
			using (var log = new Log.Group("PlaybackManager.Next()"))
			{
				var nextItem = FindNextItem();
				if (nextItem != null)
				{
					log.Info($"Found the next item in this playlist. Playing it.");
					PlayItem(nextItem);
				}
				else
				{
					log.Info($"Couldn't find the next item in this playlist. Last item maybe? Figuring out what to do now…");
					if (IsRepeatModeActive)
					{
						log.Info($"Repeat is active. Play the first item in the playlist.");
						// Wraps to the first item when repeat is on and nothing playable follows.
						PlayItem(ActiveItems.First());
					}
					else
					{
						log.Info($"Repeat is not active. Play the library.");
						PlayLibrary();
					}
				}
			}
		}

		public void Restart()
		{
			using (var log = new Log.Group("PlaybackManager.Restart()"))
			{
				if (currentPlayer != null)
				{
					var isPaused = !currentPlayer.IsPlaying;
					log.Info($"Current player status: " + (isPaused ? "paused" : "playing") + ". Destroying current/queued players in preparation for restart.");
					// Both players are torn down and rebuilt through PlayItem, which starts
					// playback. The saved position is restored afterwards.
					DestroyPlayer(currentPlayer);
					DestroyPlayer(queuedPlayer);

					if (currentPlaybackItem != null)
					{
						log.Info($"Restarting playback of current item.");
						PlayItem(currentPlaybackItem);

						if (currentPlayer != null)
						{
							log.Info($"Trying to seek back to where current item left off before restart.");
							// CurrentPosition is only updated while playing, so this restores the
							// last position seen before the restart.
							currentPlayer.Position = CurrentPosition;
						}

						if (isPaused)
						{
							log.Info($"Before restart the player was paused, so re-pause.");
							// PlayItem always starts playback, so a paused player has to be paused
							// again here.
							Pause();
						}
					}
					else
					{
						log.Info($"No current item, so playing the library.");
						PlayLibrary();
					}
				}
				else
				{
					log.Info($"Restart called, but no current player. Nothing to do.");
				}
			}
		}

		public void Seek(float position)
		{
			var player = currentPlayer;
			if (player == null) { return; }
			position = position.Clamp(0, 1);
			// Maps a 0–1 fraction onto the duration. For example, 0.25 of a 200-second track seeks
			// to 50 seconds.
			var time = TimeSpan.FromSeconds(player.Duration.TotalSeconds * position);
			Seek(time);
		}
		void Seek(TimeSpan time)
		{
			Log.Group log = null;
			log = new Log.Group("PlaybackManager.Seek()", maximumDebugLines: 10);
			var player = currentPlayer;
			if (player != null)
			{
				var clampedTime = time.Clamp(TimeSpan.Zero, player.Duration);
				log?.Info($"Seeking current player to {clampedTime.TotalSeconds:N1} seconds.");
				player.Position = clampedTime;
			}
			else
			{
				log?.Info($"No current player to seek.");
			}
			log?.Dispose();
		}

		void OnFirstPlaybackNative()
		{
		}

		Player CreatePlayer(IAudioMedia media)
		{
			using (var log = new Log.Group("PlaybackManager.CreatePlayer()", maximumDebugLines: 50))
			{
				try
				{
					log.Info($"Creating new audio player.");
					var player = new Player(media);
					return player;
				}
				catch (Exception x)
				{
					log.Error($"Failed to create new audio player.", x);
					OnPlaybackError(x.Message);
					return null;
				}
			}
		}

		void DestroyPlayer(Player player)
		{
			if (player != null)
			{
				using (var log = new Log.Group("PlaybackManager.DestroyPlayer()", maximumDebugLines: 250))
				{
					player.Pause();

					log.Info($"Unbinding audio player events.");
					player.PositionChanged -= OnPositionChanged;
					player.TrackCompleted -= OnTrackCompleted;
					player.PlaybackFailed -= OnPlaybackFailed;

					log.Info($"Disposing audio player.");
					player.Dispose();
				}
			}
		}

		//  PlaybackManager() internal instance methods ------------------------------------------------------------------------------------------------------------------------------------
		void PlayItem(PlaybackItem item)
		{
			using (var log = new Log.Group("PlaybackManager.PlayItem()", maximumDebugLines: 250))
			{
				log.Info($"Setting up playback of new item {item}.");

				log.Info($"Destroying current/queued audio players.");
				DestroyPlayer(currentPlayer);
				DestroyPlayer(queuedPlayer);
				currentPlayer = null;
				queuedPlayer = null;

				// Unplayable items are skipped up to twice. On the third in a row, playback stops
				// and the counter resets. A successful play resets it too, so only failures in a
				// row count.
				if (!item.Media.IsPlayable)
				{
					invalidMediaCount++;
					log.Error($"New item's media isn't playable. Bumped invalidMediaCount to {invalidMediaCount}.");
					if (invalidMediaCount < 3)
					{
						log.Error($"Telling user about invalid media, and triggering playback of next track.");
						OnPlaybackError(string.Format(Strings.PlaybackErrorAlertMessageInvalidMedia, item.Media.Title));
						// Next() recurses into PlayItem, so a run of unplayable items nests calls.
						// The counter limits how deep this can go.
						Next();
					}
					else
					{
						log.Error($"Too many invalid media - telling user, and stopping playback.");
						OnPlaybackError(Strings.PlaybackErrorAlertMessageInvalidPlaylist);
						invalidMediaCount = 0;
					}
				}
				else
				{
					// Removes the request from the pending queue so FindNextItem won't return it
					// again.
					if (item.ViaJukeboxRequest && requestedSongs.ContainsKey(item.Media.ID))
					{
						log.Info($"We've got a jukebox request! De-queuing it.");
						requestedSongs.Remove(item.Media.ID);
					}

					log.Info($"Playing the new item.");
					currentPlayer = CreatePlayer(item.Media);
					// The players were destroyed above. These are cleared so that a failed
					// CreatePlayer leaves nothing stale behind.
					queuedPlayer = null;
					queuedPlaybackItem = null;

					if (currentPlayer != null)
					{
						invalidMediaCount = 0;
						// A fresh start never fades in, but it fades out so the queued item can
						// crossfade over it.
						ConfigureSignalProcessing(currentPlayer, item, withFadeIn: false, withFadeOut: true);
						Play();
						HandleTrackChange(item);
					}
				}
			}
		}

		void PlayLibrary()
		{
			using (var log = new Log.Group("PlaybackManager.PlayLibrary()", maximumDebugLines: 25))
			{
				log.Info($"Playing the whole library.");
				var allSongsPlaylist = new PlayAllPlaylist();
				PlayPlaylist(new NowPlayingPlaylist(allSongsPlaylist.Name, allSongsPlaylist.Items, includeFavourites: true, repeatEnabled: true, shuffleEnabled: true));
			}
		}

		void HandleTrackChange(PlaybackItem item)
		{
			using (var log = new Log.Group("PlaybackManager.HandleTrackChange()", maximumDebugLines: 250))
			{
				log.Info($"Track changed. Setting up for next playback.");

				// An advert keeps the previous song as the resume point, so the playlist picks up
				// where it left off.
				lastPlaybackSongBeforeAdvertisement = item.Media is SubscriptionAdvertisement ? currentPlaybackItem : item;
				// Adverts and jukebox requests don't move the playlist resume point.
				lastPlaylistPlaybackSongBeforeJukeboxRequest = item.Media is SubscriptionAdvertisement || item.ViaJukeboxRequest ? lastPlaylistPlaybackSongBeforeJukeboxRequest : item;

				//  Re-wire playback events for the new current player
				currentPlaybackItem = item;
				currentPlayer.PositionChanged += OnPositionChanged;
				currentPlayer.TrackCompleted += OnTrackCompleted;
				currentPlayer.PlaybackFailed += OnPlaybackFailed;
				queuedPlaybackItem = null;
				// Re-arms the near-end jukebox sync for the new track.
				trackEndingPublishExecuted = false;

				// Must run after currentPlaybackItem is set, because FindNextItem searches from
				// it.
				QueueNextItem();

				//  Raise "track changed" notifications...
				OnMediaChanged();
				// Runs after currentPlaybackItem is updated, so the counters reflect the item that
				// just started.
				IncrementAdvertisementCounters();

				TrackPlayback();
				SyncJukeboxSongsAsync();
			}
		}

		void QueueNextItem()
		{
			using (var log = new Log.Group("PlaybackManager.QueueNextItem()", maximumDebugLines: 50))
			{
				if (Settings.CrossFadingEnabled)
				{
					log.Info($"Crossfading enabled, queueing up next item.");
					var nextItem = FindNextItem();
					if (nextItem == null)
					{
						if (IsRepeatModeActive)
						{
							log.Info($"Couldn't find next item. Repeat is enabled, so queueing first playlist item instead.");
							nextItem = ActiveItems.First();     // Repeat is active, so just use the first playlist item
						}
						else
						{
							log.Info($"Couldn't find next item. Repeat is not enabled, binding the whole library as new playlist, and queueing the first item from that.");
							//  Otherwise we need to bind the whole library as our new 'present' playlist, and queue up the first item from that…
							var allSongsPlaylist = new PlayAllPlaylist();
							// Swaps in the whole library as the playlist without starting it. The
							// current track keeps playing, and the queued item comes from the new
							// playlist.
							CurrentPlaylist = new NowPlayingPlaylist(allSongsPlaylist.Name, allSongsPlaylist.Items, includeFavourites: true, repeatEnabled: true, shuffleEnabled: true);
							nextItem = ActiveItems.First();
						}
					}

					queuedPlaybackItem = nextItem;
					log.Info($"Destroying the currently-queued audio player.");
					DestroyPlayer(queuedPlayer);
					log.Info($"Queueing & configuring item {nextItem}.");
					queuedPlayer = CreatePlayer(nextItem.Media);
					if (queuedPlayer != null)
					{
						ConfigureSignalProcessing(queuedPlayer, nextItem, withFadeIn: true, withFadeOut: true);
					}
				}
				else
				{
					log.Info($"Crossfading not enabled, no need to queue up next track.");
				}
			}
		}

		void ConfigureSignalProcessing(Player player, PlaybackItem item, bool withFadeIn, bool withFadeOut)
		{
			using (var log = new Log.Group("PlaybackManager.ConfigureSignalProcessing()", maximumDebugLines: 25))
			{
				var useVolumeLevelling = Settings.VolumeLevellingEnabled;
				var useCrossFading = Settings.CrossFadingEnabled;
				var volume = useVolumeLevelling ? item.Media.AdjustedVolume : 1.0f;

				log.Info($"Volume levelling enabled: {useVolumeLevelling}. Media volume offset: {volume}.");

				log.Info($"Crossfading enabled: {useCrossFading}. Crossfade interval: {Settings.CrossFadeInterval.TotalSeconds} seconds.");

				if (Settings.CrossFadingEnabled)
				{
					// The fade lasts at most half the track, so fade-in and fade-out never
					// overlap. For example, with a 10-second interval and a 12-second track, each
					// fade lasts 6 seconds.
					var fadeTime = TimeSpan.FromSeconds(Math.Min(Settings.CrossFadeInterval.TotalSeconds, item.Media.Duration.TotalSeconds / 2.0));
					player.ApplyVolumeRamps(volume,
											withFadeIn ? fadeTime : TimeSpan.Zero,
											withFadeOut ? fadeTime : TimeSpan.Zero,
											item.Media.Duration);
				}
				else
				{
					player.ApplyVolumeRamps(volume, TimeSpan.Zero, TimeSpan.Zero, item.Media.Duration);
				}

				// Applies the same state to both players through CompressorManager.
				compressor.Active = useVolumeLevelling;
				log.Info($"Applied volume ramps & set compressor active = {useVolumeLevelling}.");
			}
		}

		PlaybackItem FindPreviousItem()
		{
			using (var log = new Log.Group("PlaybackManager.FindPreviousItem()", maximumDebugLines: 10))
			{
				PlaybackItem previousItem = null;

				foreach (var item in ActiveItems)
				{
					if (item == currentPlaybackItem) { break; }
					previousItem = item;
				}

				if (previousItem != null && !previousItem.Media.IsPlayable)
				{
					log.Error($"Found previous item {previousItem} but the media isn't playable.");
					previousItem = null;
				}

				if (previousItem != null)
				{
					log.Info($"Found previous item {previousItem}.");
				}
				else
				{
					log.Info($"Previous item not found.");
				}

				return previousItem;
			}
		}
		
		PlaybackItem FindNextItem()
		{
			using (var log = new Log.Group("PlaybackManager.FindNextItem()", maximumDebugLines: 10))
			{
				//  If the client has enabled advertisements, there's a little more logic to apply...
				var client = User.AuthenticatedUser.Client;
				if (client.HasAdvertisements)
				{
					var advertisementsPlaylist = PlaylistManager.Instance.AdvertisementsPlaylist;
					if (advertisementsPlaylist != null)
					{
						log.Info($"Client has advertisements enabled, so we need to factor those in. Frequency: after every {client.AdvertisementFrequency} songs.");
						if (songsPlayedSinceAdvertisement >= client.AdvertisementFrequency)
						{
							var ads = advertisementsPlaylist.Items;
							var adCount = ads.Count;
							if (adCount > 0)
							{
								// The modulo keeps the index in range if the advertisements
								// playlist has shrunk since the counter was last advanced.
								var adIndexToPlay = nextAdvertisementIndexToPlay >= adCount ? (nextAdvertisementIndexToPlay % adCount) : nextAdvertisementIndexToPlay;
								var ad = new PlaybackItem(ads[adIndexToPlay]);
								log.Info($"Found advertisement {ad}. That's the next item.");
								return ad;
							}
							else
							{
								log.Info($"No need to play an advertisement - there aren't any available.");
							}
						}
						else
						{
							log.Info($"No need to play an advertisement yet.");
						}
					}
				}

				//  If we've got a waiting jukebox request, that song jumps ahead in the queue - so look for it first…
				var requestedSong = requestedSongs.Values.FirstOrDefault();
				// Skips the request that is already playing, so a song isn't queued straight after
				// itself.
				if (requestedSong != null && requestedSong.Media.ID != CurrentMedia.ID)
				{
					log.Info($"Found jukebox song request {requestedSong}. That's the next item.");
					return requestedSong;
				}

				//  Look for the next playable item…
				PlaybackItem nextItem = null;
				var currentFound = false;
				foreach (var item in ActiveItems)
				{
					if (currentFound && item.Media.IsPlayable)
					{
						nextItem = item;
						break;
					}
					// A match on any of these three items marks the start point. This lets
					// playback resume in the playlist after an advert or a jukebox request,
					// neither of which is in ActiveItems. The first match in list order wins, so
					// the earliest of the three sets where the search begins.
					if (item == currentPlaybackItem || item == lastPlaybackSongBeforeAdvertisement || item == lastPlaylistPlaybackSongBeforeJukeboxRequest) { currentFound = true; }
				}

				if (nextItem != null)
				{
					log.Info($"Found next item {nextItem}.");
				}
				else
				{
					log.Info($"Next item not found.");
				}

				return nextItem;
			}
		}

		/// <summary>
		/// Finds the 'maximum' next songs that are due for playback (including any jukebox song requests).
		/// </summary>
		List<(ISong song, string playlistName, int? jukeboxSongRequestID)> FindUpcomingSongs(int maximum)
		{
			using (var log = new Log.Group("PlaybackManager.FindUpcomingSongs()", maximumDebugLines: 25))
			{
				log.Info($"Finding upcoming {maximum} songs.");

				var jukeboxRequestPlaylistName = Strings.PlaybackTrackJukeboxRequest;
				var songs = new List<(ISong song, string playlistName, int? jukeboxSongRequestID)>();

				//  First add the currently playing song…
				var currentPlaybackItem = this.currentPlaybackItem;
				// Assumes a current item exists. Adverts are never listed as upcoming songs.
				if (!currentPlaybackItem.Media.IsAdvertisement)
				{
					log.Info($"Adding current song.");
					songs.Add(((ISong)currentPlaybackItem.Media, currentPlaybackItem.ViaJukeboxRequest ? jukeboxRequestPlaylistName : currentPlaylist.Name, currentPlaybackItem.JukeboxRequestID));
				}

				//  Then add any jukebox song requests (these jump ahead in the queue)…
				if (songs.Count < maximum)
				{
					log.Info($"Adding queued jukebox song requests.");
					foreach (var request in requestedSongs.Values)
					{
						songs.Add(((ISong)request.Media, jukeboxRequestPlaylistName, request.JukeboxRequestID));
						if (songs.Count >= maximum) { break; }
					}
				}

				//  Then add the rest of the songs from the current playlist...
				if (songs.Count < maximum)
				{
					log.Info($"Adding songs from the current playlist.");
					var currentFound = false;
					foreach (var item in ActiveItems)
					{
						// Playlist songs are counted from the last playlist song before any
						// jukebox request, so a request that is playing doesn't hide the playlist
						// position.
						if (item == lastPlaylistPlaybackSongBeforeJukeboxRequest)
						{
							currentFound = true;
							continue;
						}
						if (currentFound)
						{
							if (item.Media is ISong song)
							{
								songs.Add((song, currentPlaylist.Name, null));
							}
						}
						if (songs.Count >= maximum) { break; }
					}
				}

				//  There might still not be enough songs to fill the queue, so because jukebox queues
				//  are meant to be monitored and moved on often, we can add some repeats at the end as a padding...
				if (songs.Count < maximum)
				{
					log.Info($"Not enough songs yet! Adding more from the next playlist.");

					IPlaylist playlist;
					if (IsRepeatModeActive)
					{
						playlist = currentPlaylist;
					}
					else
					{
						playlist = new PlayAllPlaylist();
					}
					// Padding can repeat songs that are already in the list.
					foreach (var item in playlist.Items)
					{
						if (item is ISong song)
						{
							songs.Add((song, playlist is PlayAllPlaylist ? "All Songs" : playlist.Name, null));
							if (songs.Count >= maximum) { break; }
						}
					}
				}

				log.Info($"{songs.Count} upcoming songs found.");
				return songs;
			}
		}

		void IncrementAdvertisementCounters()
		{
			//  Shuffle the advertisement play point, so we're not playing the same one in the same place every time!
			if (User.AuthenticatedUser.Client.HasAdvertisements && CurrentMedia != null)
			{
				var playlist = PlaylistManager.Instance.AdvertisementsPlaylist;
				if (playlist != null)
				{
					var adts = playlist.Items.Count;
					if (adts > 0)
					{
						if (CurrentMedia.IsAdvertisement)
						{
							nextAdvertisementIndexToPlay++;
							// Wraps the advertisement rotation back to the first advert after the
							// last one has played.
							if (nextAdvertisementIndexToPlay >= adts) { nextAdvertisementIndexToPlay = nextAdvertisementIndexToPlay % adts; }
							songsPlayedSinceAdvertisement = 0;
						}
						else
						{
							songsPlayedSinceAdvertisement++;
						}
					}
				}
			}
		}

		void TrackPlayback()
		{
			using (var log = new Log.Group("PlaybackManager.TrackPlayback()", maximumDebugLines: 1000))
			{
				var media = currentPlaybackItem?.Media;
				if (media != null)
				{
					//  Tell the CMS that a playback event occurred…
					try
					{
						log.Info($"Uploading playback event for {media}.");
						HTTPClient.UploadPlaybackEvent(media);
					}
					catch (Exception x)
					{
						log.Error($"Failed to upload playback event for {media}.", x);
					}

					//  Update stats…
					log.Info($"Logging playback stats for {media}.");
					StatisticsManager.Instance.TrackMediaPlayback(media);
				}
			}
		}

		void SyncJukeboxSongsAsync()
		{
			// Runs on a pool thread. The playback collections that the main thread also uses are
			// read and changed on the main thread.
			Task.Run(async () =>
			{
				using (var log = new Log.Group("PlaybackManager.SyncJukeboxSongsAsync()", maximumDebugLines: 10000))
				{
					// Jukebox sync is skipped entirely while crossfading is on.
					if (Settings.CrossFadingEnabled)
					{
						log.Info($"Crossfading is enabled, which isn't yet supported by the jukebox functionality.");
						return;
					}

					var user = User.AuthenticatedUser;
					// Proceeds when the user, licence or store is null. It stops only when jukebox
					// is explicitly disabled.
					if (user?.License?.Store?.JukeboxEnabled == false)
					{
						log.Info($"Device license isn't bound to a store or jukebox isn't enabled, so nothing to do.");
						return;
					}

					try
					{
						//  Get any new jukebox requests from the server, and queue them to be played
						//  in due course...
						log.Info("Getting & queuing any new jukebox requests from the server.");
						var requests = await JukeboxBroker.GetRequestedSongsAsync().ConfigureAwait(false);
						// Requests are queued before the upcoming list is built, so the published
						// list includes them.
						await QueueRequestedJukeboxSongsAsync(requests);

						//  Figure out the next 'n' songs that we're going to play, and send that
						//  to the server so that the store staff know what's being played...
						var upcoming = new List<UpcomingSong>();
						var upcomingSongs = new List<(ISong song, string playlistName, int? jukeboxSongRequestID)>();
						Async.DoOnMain(() => upcomingSongs = FindUpcomingSongs(maximum: 50));
						foreach (var song in upcomingSongs)
						{
							upcoming.Add(new UpcomingSong
							{
								SongID = song.song.ID,
								PlaylistName = song.playlistName,
								JukeboxSongRequestID = song.jukeboxSongRequestID
							});
						}
						log.Info("Sending upcoming songs to server.");
						await JukeboxBroker.SetUpcomingSongsAsync(upcoming).ConfigureAwait(false);
					}
					catch (Exception x)
					{
						log.Error($"Failed to sync jukebox songs.", x);
					}
				}
			});
		}
		async Task QueueRequestedJukeboxSongsAsync(IEnumerable<JukeboxSongRequest> requests)
		{
			using (var log = new Log.Group("PlaybackManager.QueueRequestedJukeboxSongsAsync()", maximumDebugLines: 100))
			{
				// Count() enumerates the sequence, and the loops below enumerate it again, so a
				// lazy source is evaluated more than once.
				if (requests.Count() > 0)
				{
					foreach (var request in requests)
					{
						log.Info($"Got a jukebox request for <{request.SongID}> from jukebox user ID={request.UserID}.");
					}

					// Keyed by song ID. ToDictionary throws if two downloads share an ID.
					var downloads = (await DatabaseManager.Instance.SelectAllDownloadedSongsAsync()).ToDictionary(song => song.ID);

					// Playback uses the active list and the request queue on the main thread, so they
					// are changed there too.
					Async.DoOnMain(() =>
					{
						var allItems = ActiveItems;

						foreach (var request in requests)
						{
							//  If the requested song is present in the currently playing playlist, add it, and remove it from the playlist…

							for (int i = 0; i < allItems.Count; i++)
							{
								var item = allItems[i];

								// The ContainsKey check stops a second request for the same song ID
								// from adding a duplicate. Only the first request's ID is kept.
								if (item.Media.ID == request.SongID && !requestedSongs.ContainsKey(request.SongID))
								{
									log.Info($"Found the jukebox request for <{request.SongID}> in the current playlist. Queuing it up for playback.");
									requestedSongs.Add(request.SongID, new PlaybackItem(item.Media, request.ID));
									// Removes the song from the playlist's active list (shuffled or
									// unshuffled) so it won't play again in its normal slot. The other
									// list still holds it. The i-- has no effect because break
									// follows.
									allItems.RemoveAt(i);
									i--;
									break;
								}
							}

							//  Otherwise if we've got the song in our cache as a download, add that to the 'jukebox queued downloads' list...
							if (!requestedSongs.ContainsKey(request.SongID) && downloads.TryGetValue(request.SongID, out var song))
							{
								log.Info($"Found the jukebox request for <{request.SongID}> in the library. Queuing it up for playback.");
								requestedSongs.Add(request.SongID, new PlaybackItem(song, request.ID));
							}

							//  Otherwise, just ignore the jukebox request...
						}
					});
				}
				else
				{
					log.Info($"Nothing to queue.");
				}
			}
		}
		#endregion

		#region Broadcast & events
		public event EventHandler<PlaybackStateChangedEventArgs> PlaybackStarted;
		public event EventHandler<PlaybackStateChangedEventArgs> PlaybackPaused;
		public event EventHandler<PlaybackStateChangedEventArgs> PlaybackFinished;
		public event EventHandler<PlaybackStateChangedEventArgs> MediaChanged;
		public event EventHandler<PositionChangedEventArgs> PositionChanged;
		public event EventHandler<ErrorEventArgs> PlaybackError;

		void OnPlaybackStarted()
		{
			using (new Log.Group("PlaybackManager.OnPlaybackStarted()", maximumDebugLines: 25))
			{
				PlaybackStarted?.Invoke(this, new PlaybackStateChangedEventArgs(CurrentPlaylist, CurrentMedia, CurrentMediaIsJukeboxRequest));
			}
		}
		void OnPlaybackPaused()
		{
			using (new Log.Group("PlaybackManager.OnPlaybackPaused()", maximumDebugLines: 10))
			{
				PlaybackPaused?.Invoke(this, new PlaybackStateChangedEventArgs(CurrentPlaylist, CurrentMedia, CurrentMediaIsJukeboxRequest));
			}
		}
		void OnPlaybackFinished()
		{
			using(new Log.Group("PlaybackManager.OnPlaybackFinished()", maximumDebugLines: 10))
			{
				PlaybackFinished?.Invoke(this, new PlaybackStateChangedEventArgs(CurrentPlaylist, null, false));
			}
		}
		void OnMediaChanged()
		{
			using (new Log.Group("PlaybackManager.OnMediaChanged()", maximumDebugLines: 10))
			{
				MediaChanged?.Invoke(this, new PlaybackStateChangedEventArgs(CurrentPlaylist, CurrentMedia, CurrentMediaIsJukeboxRequest));
			}
		}
		void OnPlaybackTimerFired(object sender, EventArgs e)
		{
			// The timer fires on a pool thread, so the state check is marshalled to the main
			// thread.
			Async.DoOnMain(() =>
			{
				var current = currentPlayer;

				//  Broadcast native player play/pause events...
				if (current != null && current.IsPlaying != isNativePlayerPlaying)
				{
					using (var log = new Log.Group("PlaybackManager.OnPlaybackTimerFired()", maximumDebugLines: 10))
					{
						log.Info($"Native & wrapper players disagree on IsPlaying state. Native={isNativePlayerPlaying}, wrapper={current.IsPlaying}. Handling.");
						
						if (currentPlayer.IsPlaying)
						{
							isNativePlayerPlaying = true;
							OnPlaybackStarted();
						}
						else
						{
							isNativePlayerPlaying = false;
							OnPlaybackPaused();
						}
					}
				}
			});
		}

		/// <summary>
		/// Handle position changes, and set up the next track for playback if we're crossfading.
		/// </summary>
		void OnPositionChanged(object sender, Player.PositionChangedEventArgs e)
		{
			// Lazy so that a log group is only opened, and then disposed at the end, on
			// notifications that actually log something.
			Lazy<Log.Group> log = new Lazy<Log.Group>(() => new Log.Group($"PlaybackManager.OnPositionChanged()", maximumDebugLines: 25));

			//  Work out play/pause state (hopefully) and tied to that, decide if we're stuck (which happens when the native
			//  audio player stalls due to DSP or otherwise invalid audio)...
			if (IsPlaying)
			{
				// Position not moving while the player reports it is playing is treated as a
				// stall.
				if (CurrentPosition == currentPlayer.Position)
				{
					if (invalidDecodeCount > 0)
					{
						//  Native player consistently gives play status 'true' between these two notifications,
						//  but the player is stalled. We'll give it an extra second, otherwise we'll
						//  trigger 'stall' bug detection far too early and cause chaos…
						log.Value.Warning($"Something's wrong. Native player says it's playing, but playback head isn't progressing. Invalid media? Letting it run for a bit…");
					}

					invalidDecodeCount++;
					// After more than 10 position notifications in a row with no movement, the
					// media is treated as undecodable and skipped.
					if (invalidDecodeCount > 10)
					{
						//  Playback has failed, due to our inability to decode media or other failure,
						//  likely due to native DSP or a corrupt/limited media file. Alert the user & go next.
						log.Value.Error($"Failed to decode media: <{CurrentMedia.ID}> '{CurrentMedia.Title}'. Alerting user & skipping to next item…");
						if (CurrentMedia is ISong song)
						{
							StatisticsManager.Instance.TrackFailedPlayback(song);
						}
						invalidDecodeCount = 0;
						OnPlaybackError(string.Format(Strings.PlaybackErrorAlertMessageInvalidMedia, CurrentMedia.Title));
						Next();
						log.Value.Dispose();
						// Returns early so the old item's position isn't recorded or broadcast
						// after Next() has switched tracks.
						return;
					}
				}
				else
				{
					// Any forward progress resets the stall counter.
					invalidDecodeCount = 0;
				}

				CurrentPosition = currentPlayer.Position;
			}

			//  Raise position notifications...
			PositionChanged?.Invoke(this, new PositionChangedEventArgs(CurrentPlaylist, CurrentMedia, e.Position));

			//  If crossfading is enabled, and we're at the point where we've got a queued player ready to start, start that fading in…
			if (Settings.CrossFadingEnabled &&
				queuedPlayer != null &&
				currentPlayer.IsPlaying &&
				!queuedPlayer.IsPlaying &&
				currentPlayer.IsFadingOut)
			{
				log.Value.Info($"Crossfading enabled, and current track is fading out, so starting queued track fading in.");
				queuedPlayer.Play();
			}

			//  If jukebox is enabled, and this track is down to 30 seconds left, re-sync our jukebox data.
			//  This is useful so that things keep moving along on the source SAAS end, and that any last-minute
			//  changes to requests are acted on in a timely manner…
			if (!trackEndingPublishExecuted && User.AuthenticatedUser?.License?.Store?.JukeboxEnabled == true)
			{
				var timeRemaining = currentPlaybackItem.Media.Duration - CurrentPosition;
				// The 20–30 second window, together with trackEndingPublishExecuted, makes the
				// sync run once per track. That flag is reset in HandleTrackChange.
				if (timeRemaining.TotalSeconds > 20 && timeRemaining.TotalSeconds < 30)
				{
					log.Value.Info($"The current track is nearly finished, so deal with jukebox requests & publishing upcoming songs.");
					trackEndingPublishExecuted = true;
					SyncJukeboxSongsAsync();
				}
			}

			if (log.IsValueCreated)
			{
				log.Value.Dispose();
			}
		}
		/// <summary>
		/// Track completed playing, so prepare for next track…
		/// </summary>
		void OnTrackCompleted(object sender, EventArgs e)
		{
			using (var log = new Log.Group("PlaybackManager.OnTrackCompleted()", maximumDebugLines: 500))
			{
				//  If crossfading is enabled, we've already got a player set up for the next track, so kick that off…
				if (Settings.CrossFadingEnabled)
				{
					log.Info($"Crossfading enabled, so tearing down current audio player & starting queued audio player.");
					// Hands ownership of the already-playing queued player to currentPlayer.
					// queuedPlayer is cleared so it isn't destroyed twice.
					DestroyPlayer(currentPlayer);
					currentPlayer = queuedPlayer;
					queuedPlayer = null;

					if (currentPlayer != null && queuedPlaybackItem != null)
					{
						// HandleTrackChange wires events to the new currentPlayer. Until then the
						// promoted player's events are unbound.
						HandleTrackChange(queuedPlaybackItem);
					}
					else
					{
						log.Warning($"Queued player or item is null. What happened to it? Playing next instead.");
						Next();
					}
				}
				else
				{
					log.Info($"Playing next item.");
					Next();
				}
			}
		}

		/// <summary>
		/// Playback failed. Perhaps the network link to the source media file has gone down or the file doesn't exist any more.
		/// </summary>
		void OnPlaybackFailed(object sender, ErrorEventArgs e)
		{
			using (var log = new Log.Group("PlaybackManager.OnPlaybackFailed()", maximumDebugLines: 25))
			{
				log.Error($"Playback failed with message '{e?.Message}'.");
				// e is dereferenced here even though it was null-checked in the log line above.
				OnPlaybackError(e.Message ?? Strings.UnknownErrorMessage);
			}
		}

		void OnPlaybackError(string message)
		{
			PlaybackError?.Invoke(this, new ErrorEventArgs(message));
		}
		#endregion
	}
}
