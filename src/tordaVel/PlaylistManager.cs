/*
 * Central access point for the app's playlists: it reads them from DatabaseManager, caches the
 * list in memory, and raises events when they change. Writes go to the database first and then
 * through OnPlaylistsChanged, which drops the cache so that the next AllPlaylists read reloads it.
 * RefreshPlaylists downloads subscription playlists and then, in background work, syncs them into
 * the database. That work removes rows whose files are missing, re-flags files whose MD5 differs
 * from the server's, deletes unreferenced .m4a/.mp3 files and raises change, network and
 * new-playlist events. The static constructor creates the only instance, reached through Instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using tordaVel.Models;
using WelbeBex.Xplat;

namespace tordaVel
{
    public class PlaylistManager
    {
        /// <summary>
        /// MinValue makes the first non-forced refresh always pass the 60-minute check, because Now
        /// minus MinValue is far larger than an hour.
        /// </summary>
        private DateTimeOffset lastPlaylistRefresh = DateTimeOffset.MinValue;
        /// <summary>
        /// Null means not loaded. Cache fills it lazily, and each change event clears it.
        /// </summary>
        private List<IPlaylist> cache;
        private readonly object cacheLock = new object();

        /// <summary>
        /// Stays set from the start of a refresh until the background sync ends or the download
        /// fails; calls made in between return at once.
        /// </summary>
        private bool playlistsRefreshing;

        private static readonly PlaylistManager instance;
        static PlaylistManager() { instance = new PlaylistManager(); }
        public static PlaylistManager Instance => instance;

        private PlaylistManager()
        {
            // Runs once, when the static constructor builds the instance, before any playlist is
            // read.
            EnsureSingletonPlaylists();
        }

        /// <summary>
        /// Returns the cached list itself rather than a copy, so all callers share one list until
        /// the next change event.
        /// </summary>
        public List<IPlaylist> AllPlaylists => Cache;

        public List<IPlaylist> BrowseablePlaylists
        {
            get
            {
                // Copies first so that removing entries leaves the shared cache untouched.
                var playlists = new List<IPlaylist>(AllPlaylists);
                for (var i = 0; i < playlists.Count; i++)
                {
                    var playlist = playlists[i];
                    var remove = false;
                    // The special singleton playlists and advertisement playlists are always
                    // hidden. Any other non-custom playlist is hidden when it has no items, while
                    // a custom one stays even when empty.
                    if (!remove) remove = (playlist is MusicLibrarySongsPlaylist || playlist is FavouritesPlaylist || playlist is SkippedPlaylist || playlist is AdvertisementsPlaylist);
                    if (!remove) remove = !(playlist is CustomPlaylist) && !playlist.HasItems;
                    if (remove)
                    {
                        playlists.RemoveAt(i);
                        // Steps back because RemoveAt shifts the next playlist into index i;
                        // without this, when two hidden playlists are adjacent, the second would
                        // be skipped.
                        i--;
                    }
                }
                return playlists;
            }
        }

        public AdvertisementsPlaylist AdvertisementsPlaylist
        {
            // Returns the first advertisements playlist in cache order, or null if there is none.
            get { foreach (var playlist in AllPlaylists) { if (playlist is AdvertisementsPlaylist) return (AdvertisementsPlaylist)playlist; } return null; } }

        public List<ISong> AllPlayableSongs
        {
            get
            {
                // Reads every playlist straight from the database, bypassing the cache.
                var songsDictionary = new OrderedDictionary<string, ISong>();
                foreach (var playlist in DatabaseManager.Instance.SelectAllPlaylists())
                {
                    if (playlist.HasItems)
                    {
                        foreach (var item in playlist.Items)
                        {
                            // Skipping keys already present keeps each song's first occurrence in
                            // its position, because adding it again would move it to the end.
                            // Undownloaded subscription songs are left out.
                            if ((item is ISong) && !(item is UndownloadedSubscriptionSong) && !songsDictionary.ContainsKey(item.ID))
                            {
                                songsDictionary.Add(item.ID, (ISong)item);
                            }
                        }
                    }
                }
                return songsDictionary.Values.ToList();
            }
        }

        private void EnsureSingletonPlaylists()
        {
            IPlaylist[] singletonPlaylists = { MusicLibrarySongsPlaylist.Instance, FavouritesPlaylist.Instance, SkippedPlaylist.Instance };
            // Hands the three singleton playlists to the database layer; the advertisements
            // playlist is not among them.
            DatabaseManager.Instance.EnsureSpecialPlaylists(singletonPlaylists);
        }

        public IPlaylist GetPlaylist(string key)
        {
            foreach (var playlist in AllPlaylists)
            {
                // Matches on Key with string equality and returns the first match, or null after
                // the loop.
                if (playlist.Key == key)
                    return playlist;
            }
            return null;
        }

        public void SavePlaylist(IPlaylist playlist)
        {
            // The database is written before the event, so handlers that reload through
            // AllPlaylists see the change.
            DatabaseManager.Instance.UpdatePlaylist(playlist, true);
            PostChangeEvent(playlist);
        }

        public void RemovePlaylist(IPlaylist playlist)
        {
            DatabaseManager.Instance.DeletePlaylist(playlist);
            PostChangeEvent(playlist);
        }

        public void SaveSortOrder(IEnumerable<IPlaylist> playlists)
        {
            DatabaseManager.Instance.UpdateSortOrder(playlists);
            PostChangeEvent(playlists);
        }

        /// <summary>
        /// As async void, this method cannot be awaited by callers. Exceptions from the download
        /// are caught below instead of reaching the caller.
        /// </summary>
        public async void RefreshPlaylists(bool force)
        {
            // A call made while another refresh runs returns without doing anything, even when
            // force is true.
            if (playlistsRefreshing) return;
            playlistsRefreshing = true;
            // For example, after a refresh at 10:00, a non-forced call at 10:45 returns, while one
            // at 11:00 or later proceeds. The time is stamped before the download, so a failed
            // download still restarts the 60-minute window.
            if (!force && (DateTimeOffset.Now - lastPlaylistRefresh < TimeSpan.FromMinutes(60)))
            {
                playlistsRefreshing = false;
                return;
            }
            lastPlaylistRefresh = DateTimeOffset.Now;
            try
            {
                // Get playlists from server.
                List<SubscriptionPlaylist> downloadedPlaylists = null;
                using (var log = new Log.Group("PlaylistManager.RefreshPlaylists() [Playlist download]", debugTime: 10000))
                {
                    // Item1 holds the downloaded playlists, and Item2 signals that the disk space
                    // limit was reached.
                    var result = await HTTPClient.GetPlaylists();
                    downloadedPlaylists = result.Item1;
                    log.Info("Downloaded " + (downloadedPlaylists?.Count ?? 0) + " playlist(s).");
                    if (result.Item2)
                    {
                        log.Error($"Disk space limit reached.");
                        OnDiskSpaceLimitReached();
                    }
                }

                // The flag is cleared only when this work ends, failed or not, so no other refresh
                // starts until the sync finishes.
                Async.DoInBackground(AsyncTaskPriority.System, () =>
                {
                    try
                    {
                        using (var log = new Log.Group("PlaylistManager.RefreshPlaylists() [Playlist sync]", debugTime: 60000))
                        {
                            var changed = false;
                            List<IAudioMedia> allDownloadedMedia = DatabaseManager.Instance.SelectAllDownloadedMedia();

                            // Sync the database & perform tidy-up actions.
                            log.Info("Got all downloaded media.");
                            // Holds the IDs of all subscription songs and advertisements in the
                            // database, including those whose file is gone. The final cleanup uses
                            // it to decide which files on disk to keep.
                            var filesDownloaded = new List<string>(allDownloadedMedia.Count);
                            var removedMedia = new List<IAudioMedia>();
                            foreach (var media in allDownloadedMedia)
                            {
                                if ((media is SubscriptionSong) || (media is SubscriptionAdvertisement))
                                {
                                    filesDownloaded.Add(media.ID);
                                    // Only media with a local file URL are checked; any whose file
                                    // no longer exists is removed from the database below.
                                    if (media.URL.IsFile && (!File.Exists(media.URL.LocalPath)))
                                    {
                                        removedMedia.Add(media);
                                    }
                                }
                            }

                            if (removedMedia.Count > 0)
                            {
                                log.Info("Got some media requiring deletion.");
                                DatabaseManager.Instance.DeleteMedia(removedMedia);
                                log.Info("Deleted media from database.");
                                changed = true;
                            }

                            List<SubscriptionPlaylist> newPlaylists = null;
                            log.Info("Syncing downloaded playlists with database…");
                            // SyncPlaylists reports through its return value whether the database
                            // changed, and through newPlaylists which playlists are new.
                            if (DatabaseManager.Instance.SyncPlaylists(downloadedPlaylists, out newPlaylists))
                            {
                                changed = true;
                            }
                            log.Info("Synced downloaded playlists with database. Any changes? " + changed);

                            log.Info("Get list of downloaded media file references…");
                            // Collects the names of .m4a and .mp3 files in the documents folder,
                            // matching the extension regardless of case.
                            var existingFilenames = new DirectoryInfo(App.Instance.DocumentsFolder).GetFiles()
                                .Filter(file => file.Extension.Equals(".m4a", StringComparison.InvariantCultureIgnoreCase) || file.Extension.Equals(".mp3", StringComparison.InvariantCultureIgnoreCase))
                                .Map(file => file.Name)
                                .ToList();
                            log.Info("Got list of downloaded media file references.");

                            // Check for differences in media by MD5 hash.
                            var serverMedia = new Dictionary<string, BaseSubscriptionAudioMedia>();
                            foreach (var serverPlaylist in downloadedPlaylists)
                            {
                                foreach (var serverItem in serverPlaylist.Items)
                                {
                                    var serverSong = serverItem as BaseSubscriptionAudioMedia;
                                    if ((serverSong != null) && (serverSong.FileHash != null))
                                    {
                                        // Keying by media ID means an item that appears in several
                                        // playlists is checked only once. Items without a server
                                        // hash are never checked.
                                        serverMedia[serverSong.ID] = serverSong;
                                    }
                                }
                            }
                            log.Info("Checking the server file hashes match our local file references…");
                            foreach (var serverSong in serverMedia.Values)
                            {
                                // A local file is named by the media ID alone, so only media whose
                                // ID equals an existing file name gets hashed.
                                if (existingFilenames.Contains(serverSong.ID))
                                {
                                    var songLocalPath = Path.Combine(App.Instance.DocumentsFolder, serverSong.ID);
                                    string localHash = null;
                                    using (var md5 = MD5.Create())
                                    {
                                        using (var stream = File.OpenRead(songLocalPath))
                                        {
                                            // Formats the hash as lowercase hex with no
                                            // separators, so bytes AB 01 become 'ab01'. The result
                                            // is then compared to the server value with exact
                                            // string equality.
                                            localHash = BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLower();
                                        }
                                    }
                                    var serverHash = serverSong.FileHash;
                                    if (localHash != serverHash)
                                    {
                                        log.Warning($"Media <{serverSong.ID}> - MD5 hashes don't match (local={localHash} : server={serverHash}). Removing local file & flagging for re-download.");
                                        // The database is updated before the delete, so the media
                                        // is flagged for download again even if the file cannot be
                                        // removed.
                                        DatabaseManager.Instance.MarkMediaAsDownloaded(serverSong.ID, false);
                                        try
                                        {
                                            File.Delete(songLocalPath);
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Warning($"Couldn't remove changed media '{songLocalPath}'", ex);
                                        }
                                        changed = true;
                                    }
                                }
                            }

                            // Post events.
                            if (changed)
                            {
                                // Null arrives at handlers as an empty list. This call also clears
                                // the cache.
                                OnPlaylistsChanged(null);
                            }
                            if (!DownloadManager.Instance.StartWithNetworkCheck())
                            {
                                OnNetworkUnavailable();
                            }
                            // newPlaylists is the list produced by SyncPlaylists above.
                            if (newPlaylists.Count > 0)
                            {
                                OnNewPlaylistsAvailable(newPlaylists);
                            }

                            // Now handle odd files which we no longer have a database reference to.
                            if (existingFilenames.Count > 0)
                            {
                                log.Info("Deleting subscription media on disk that isn't in the database.");
                                foreach (var existingFilename in existingFilenames)
                                {
                                    // Deletes any audio file whose name is not the ID of a
                                    // subscription song or advertisement that was in the database
                                    // when this sync began. Failures are logged and the loop
                                    // continues.
                                    if (!filesDownloaded.Contains(existingFilename))
                                    {
                                        try
                                        {
                                            File.Delete(Path.Combine(App.Instance.DocumentsFolder, existingFilename));
                                            log.Info("Deleted file: " + existingFilename);
                                        }
                                        catch (Exception ex)
                                        {
                                            log.Error("Couldn't delete file: " + existingFilename, ex);
                                        }
                                    }
                                }
                            }
                        }
                    }
                    finally
                    {
                        playlistsRefreshing = false;
                    }
                });
            }
            catch (Exception ex)
            {
                // Reached when the download fails. Clearing the flag lets a later call run, but
                // the 60-minute window set above still applies to non-forced calls.
                Log.Warning($"Failed to download playlists.", ex);
                playlistsRefreshing = false;
            }
        }

        public int GetUndownloadedPlaylistCount()
        {
            // Queries the database on each call; the cache is not used.
            return DatabaseManager.Instance.SelectUndownloadedPlaylists().Count;
        }

        public class PlaylistsChangedEventArgs:EventArgs
        {
            public PlaylistsChangedEventArgs(List<IPlaylist> changedPlaylists)
            {
                ChangedPlaylists = changedPlaylists;
            }

            public List<IPlaylist> ChangedPlaylists { get; private set; }
        }

        public void PostChangeEvent()
        {
            // Signals a change without naming any playlist, so handlers receive an empty list.
            OnPlaylistsChanged(new IPlaylist[0]);
        }

        public void PostChangeEvent(IPlaylist playlist)
        {
            // Null becomes an empty list rather than a list that holds null.
            OnPlaylistsChanged(playlist == null ? new IPlaylist[0] : new[] { playlist });
        }

        public void PostChangeEvent(IEnumerable<IPlaylist> playlists)
        {
            OnPlaylistsChanged(playlists);
        }

        public event EventHandler<PlaylistsChangedEventArgs> PlaylistsChanged;

        void OnPlaylistsChanged(IEnumerable<IPlaylist> playlists)
        {
            // The cache is cleared before raising the event, so handlers that read AllPlaylists
            // reload from the database.
            cache = null;
            PlaylistsChanged?.Invoke(this, new PlaylistsChangedEventArgs((playlists ?? new IPlaylist[0]).ToList()));
        }

        public class NewPlaylistsAvailableEventArgs : EventArgs
        {
            public NewPlaylistsAvailableEventArgs(List<SubscriptionPlaylist> newPlaylists)
            {
                NewPlaylists = newPlaylists;
            }

            public List<SubscriptionPlaylist> NewPlaylists { get; private set; }
        }

        public event EventHandler<NewPlaylistsAvailableEventArgs> NewPlaylistsAvailable;

        void OnNewPlaylistsAvailable(List<SubscriptionPlaylist> newPlaylists)
        {
            NewPlaylistsAvailable?.Invoke(this, new NewPlaylistsAvailableEventArgs(newPlaylists));
        }

        public event EventHandler NetworkUnavailable;

        void OnNetworkUnavailable()
        {
            // Handlers receive null instead of an EventArgs instance.
            NetworkUnavailable?.Invoke(this, null);
        }

        public event EventHandler DiskSpaceLimitReached;

        void OnDiskSpaceLimitReached()
        {
            // Handlers receive null instead of an EventArgs instance.
            DiskSpaceLimitReached?.Invoke(this, null);
        }

        private List<IPlaylist> Cache
        {
            get
            {
                lock (cacheLock)
                {
                    // Read once: a change event clears the field without the lock.
                    var playlists = cache;
                    if (playlists == null)
                    {
                        playlists = DatabaseManager.Instance.SelectAllPlaylists();
                        // A PlayAllPlaylist is inserted first in every freshly loaded list, so
                        // AllPlaylists starts with it.
                        playlists.Insert(0, new PlayAllPlaylist());
                        cache = playlists;
                    }
                    return playlists;
                }
            }
        }
    }
}
