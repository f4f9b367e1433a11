/*
 * Keeps the app's local SQLite music library. A single shared instance opens the library file,
 * copying a bundled default in when none exists, and answers queries for downloaded songs, albums,
 * artists, genres and playlists. Rows become media and playlist objects through
 * CreateMediaFromRecord and CreatePlaylistFromRecord, which choose a type from each row's source
 * column. Writes go through UpsertPlaylist, which SyncPlaylists runs for each downloaded playlist
 * inside one transaction before it prunes subscription and advertisement rows the sync set no
 * longer names. Queries reach the connections through properties that wait until the database has
 * been opened.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using SQLite;
using tordaVel.Models;

namespace tordaVel
{
    /// <summary>
    /// Playlists link to songs through playlists_songs rows (playlistKey, songID, playlistTrack),
    /// and songs link to genres through songs_genres rows (songID, genreID).
    /// </summary>
    public class DatabaseManager
    {
        // Singleton
        private static readonly DatabaseManager instance = new DatabaseManager();
        /// <summary>
        /// The private constructor opens or creates the library once, when the single instance is
        /// built, so every caller of Instance finds the connections already set up.
        /// </summary>
        private DatabaseManager() { EnsureDatabase(); }
        static DatabaseManager() { }   // Inform C# compiler that we want lazy initialization. Otherwise the static initializer actually will run on class load, and defeat the purpose of lazy initialization.
        public static DatabaseManager Instance => instance;

        /// <summary>
        /// Set by EnsureDatabase to Library.sqlite inside the app's documents folder. ResetDatabase
        /// reads it to find the file to delete.
        /// </summary>
        private string databasePath;
        /// <summary>
        /// Opened read-write with full mutex locking, so one connection can be shared by callers on
        /// different threads. All writes in this class go through it.
        /// </summary>
        private SQLite.SQLiteConnection database;
        /// <summary>
        /// Opened read-only, so it can serve queries only. It is used only by
        /// SelectAllDownloadedMediaAsync.
        /// </summary>
        private SQLite.SQLiteAsyncConnection databaseAsync;
        /// <summary>
        /// Starts unsignaled. EnsureDatabase signals it once both connections are open, and it is
        /// never reset afterwards.
        /// </summary>
        private ManualResetEvent databaseLoaded = new ManualResetEvent(false);
        /// <summary>
        /// Blocks the caller until the event has been signaled, so no query runs against a
        /// connection that has not been assigned yet.
        /// </summary>
        private SQLite.SQLiteConnection Database { get { this.databaseLoaded.WaitOne(); return this.database; } }
        private SQLite.SQLiteAsyncConnection DatabaseAsync { get { this.databaseLoaded.WaitOne(); return this.databaseAsync; } }

        /// <summary>
        /// Wipes the user's library and puts the bundled default back in its place.
        /// </summary>
        public void ResetDatabase()
        {
            // Both connections are closed before the file is deleted, since an open one keeps the
            // file in use. EnsureDatabase then copies in the default library and reopens both.
            database.Dispose();
            // Waits synchronously for the async connection to finish closing, so the file is
            // released before File.Delete runs.
            databaseAsync.CloseAsync().Wait();
            File.Delete(databasePath);
            EnsureDatabase();
        }

        /// <summary>
        /// Downloaded media sorted by title. Each row is converted by CreateMediaFromRecord, so the
        /// concrete type depends on the row's source and ID.
        /// </summary>
        public List<IAudioMedia> SelectAllDownloadedMedia()
        {
            return Database.Query<AudioMediaDAO>("SELECT * FROM songs WHERE isDownloaded = 1 ORDER BY title")
                .Map<AudioMediaDAO, IAudioMedia>(record => CreateMediaFromRecord(record)).ToList();
        }

        /// <summary>
        /// Runs the query on the read-only async connection, then converts the rows on a
        /// thread-pool task so the caller's thread is not held while objects are built.
        /// </summary>
        public async Task<List<IAudioMedia>> SelectAllDownloadedMediaAsync()
        {
            List<AudioMediaDAO> recordSet = await DatabaseAsync.QueryAsync<AudioMediaDAO>("SELECT * FROM songs WHERE isDownloaded = 1 ORDER BY title");
            // The list is given the capacity of the record set because at most one item is added
            // per record.
            List<IAudioMedia> results = new List<IAudioMedia>(recordSet.Count);
            await Task.Run(() =>
            {
                foreach (AudioMediaDAO record in recordSet)
                {
                    results.Add(CreateMediaFromRecord(record));
                }
            });
            return results;
        }
        /// <summary>
        /// Loads all downloaded media and keeps only the items that are songs, so items of other
        /// kinds are dropped.
        /// </summary>
        public async Task<List<ISong>> SelectAllDownloadedSongsAsync()
        {
            List<IAudioMedia> media = await SelectAllDownloadedMediaAsync();
            List<ISong> songs = new List<ISong>(media.Count);
            foreach (var item in media)
            {
                if (item is ISong song)
                {
                    songs.Add(song);
                }
            }
            return songs;
        }

        /// <summary>
        /// Removes the join rows before each song row so no playlist link points at a missing song.
        /// The two statements per item run outside a transaction.
        /// </summary>
        public void DeleteMedia(List<IAudioMedia> media)
        {
            foreach (var itemToRemove in media)
            {
                Database.Execute("DELETE FROM playlists_songs WHERE songID = ?1", itemToRemove.ID);
                Database.Execute("DELETE FROM songs WHERE id = ?1", itemToRemove.ID);
            }
        }

        /// <summary>
        /// Syncs the database playlists to match the downloaded set exactly, deleting anything that is present locally but not in the downloaded set.
        /// Returns whether or not changes were made to the database.
        /// </summary>
        public bool SyncPlaylists(List<SubscriptionPlaylist> downloadedPlaylists, out List<SubscriptionPlaylist> newPlaylists)
        {
            // Becomes true if any upsert or prune statement changes rows, and the caller receives
            // it as the return value.
            bool modified = false;
            List<SubscriptionPlaylist> insertedPlaylists = new List<SubscriptionPlaylist>();
            // Loaded once before the transaction and shared by every UpsertPlaylist call below, so
            // a genre inserted for one playlist is found again for later songs in the same sync.
            Dictionary<string, long> genreLookup = this.SelectAllGenresAsDictionary();
            // All upserts and deletes commit together, and an exception inside rolls every one of
            // them back.
            this.Database.RunInTransaction(() =>
            {
                // Errors are logged and rethrown, so the transaction is rolled back as a whole and
                // the caller sees the failure.
                try
                {
                    // Collects every item ID from every downloaded playlist. It later decides
                    // which subscription and advertisement songs are kept.
                    List<string> mediaIDs = new List<string>();
                    List<string> playlistKeys = new List<string>();
                    foreach (var playlist in downloadedPlaylists)
                    {
                        // The compound OR keeps modified true once any playlist has changed, and
                        // each call's own result is folded into it.
                        modified |= UpsertPlaylist(playlist, true, genreLookup, out bool wasInserted);
                        if (wasInserted)
                        {
                            insertedPlaylists.Add(playlist);
                        }

                        playlistKeys.Add(playlist.Key);
                        List<IAudioMedia> items = playlist.Items;
                        List<string> songIDs = new List<string>(items.Count);
                        foreach (var item in items)
                        {
                            songIDs.Add(item.ID);
                        }

                        mediaIDs.AddRange(songIDs);
                    }

                    // Remove any subscription playlist that wasn't in the sync set
                    int subscriptionSource = (int)MediaSource.Subscription;
                    // Both sources are pruned the same way, because advertisement playlists and
                    // songs come from the same download as subscription ones.
                    int advertisementSource = (int)MediaSource.Advertisement;
                    if (playlistKeys.Count > 0)
                    {
                        // Example: synced keys "a" and "b" give "key NOT IN ('a','b')". Music
                        // library, custom and special playlists are never touched, because they
                        // have other source values.
                        if (this.Database.Execute($"DELETE FROM playlists WHERE (source = {subscriptionSource} OR source = {advertisementSource}) AND key NOT IN ({BuildSelectInList(playlistKeys)})") > 0)
                        {
                            modified = true;
                        }
                    }
                    else
                    {
                        // With no downloaded playlists at all, every subscription and
                        // advertisement playlist is removed.
                        if (this.Database.Execute($"DELETE FROM playlists WHERE (source = {subscriptionSource} OR source = {advertisementSource})") > 0)
                        {
                            modified = true;
                        }
                    }

                    // Remove any subscription song that isn't in any playlist anymore
                    if (mediaIDs.Count > 0)
                    {
                        // A subscription or advertisement song survives only if some downloaded
                        // playlist lists its ID, whether or not the file has been downloaded.
                        if (this.Database.Execute($"DELETE FROM songs WHERE (source = {subscriptionSource} OR source = {advertisementSource}) AND id NOT IN ({BuildSelectInList(mediaIDs)})") > 0)
                        {
                            modified = true;
                        }
                    }
                    else
                    {
                        // With no item IDs in the sync set, every subscription and advertisement
                        // song is removed.
                        if (this.Database.Execute($"DELETE FROM songs WHERE (source = {subscriptionSource} OR source = {advertisementSource})") > 0)
                        {
                            modified = true;
                        }
                    }

                    // Remove any leftover join records between deleted playlists or songs.
                    this.Database.Execute("DELETE FROM playlists_songs WHERE playlistKey NOT IN (SELECT key FROM playlists) OR songID NOT IN (SELECT id FROM songs)");
                }
                catch (Exception ex)
                {
                    // The exception is logged here and then rethrown, which makes RunInTransaction
                    // roll back.
                    Log.Error("Failed to sync playlists to database.", ex);
                    throw;
                }
            });
            // Assigned after the transaction, so an exception leaves the out value unassigned and
            // the caller receives the rethrown error instead.
            newPlaylists = insertedPlaylists;
            return modified;
        }

        /// <summary>
        /// Flips the isDownloaded flag for one song. A null ID does nothing.
        /// </summary>
        public void MarkMediaAsDownloaded(string mediaID, bool downloaded)
        {
            if (mediaID != null)
            {
                try
                {
                    // Numbered parameters bind by position, so ?1 is mediaID and ?2 is the 0/1
                    // flag, even though ?2 appears first in the text.
                    this.Database.Execute("UPDATE songs SET isDownloaded = ?2 WHERE id = ?1", mediaID, downloaded ? 1 : 0);
                }
                catch (SQLiteException)
                {
                    // The SQLite extended error code is logged and the exception is swallowed, so
                    // the caller cannot tell whether the update happened.
                    Log.Error("SQLite error code " + SQLite3.ExtendedErrCode(this.Database.Handle), null);
                }
            }
        }

        /// <summary>
        /// Writes a single playlist, and its items when withItems is true, outside any transaction.
        /// The modified flag and the inserted flag are both discarded.
        /// </summary>
        public void UpdatePlaylist(IPlaylist playlist, bool withItems)
        {
            Dictionary<string, long> genreLookup = this.SelectAllGenresAsDictionary();
            this.UpsertPlaylist(playlist, withItems, genreLookup, out bool wasInserted);
        }

        /// <summary>
        /// The join rows and the playlist row are removed in one transaction, so either both go or
        /// neither does. The songs themselves stay.
        /// </summary>
        public void DeletePlaylist(IPlaylist playlist)
        {
            this.Database.RunInTransaction(() =>
            {
                this.Database.Execute("DELETE FROM playlists_songs WHERE playlistKey = ?1", playlist.Key);
                this.Database.Execute("DELETE FROM playlists WHERE key = ?1", playlist.Key);
            });
        }

        /// <summary>
        /// Returns non-aggregate subscription and advertisement playlists that still hold at least
        /// one subscription or advertisement song not yet downloaded, in sortOrder and then name
        /// order.
        /// </summary>
        public List<SubscriptionPlaylist> SelectUndownloadedPlaylists()
        {
            List<SubscriptionPlaylist> playlists = new List<SubscriptionPlaylist>();
            // The two parameters are reused by number inside the subquery, so only two values are
            // passed for four placeholders.
            foreach (var record in this.Database.Query<PlaylistDAO>("SELECT * FROM playlists WHERE (source = ?1 OR source = ?2) AND isAggregate = 0 AND key IN (SELECT playlistKey from playlists_songs WHERE songID IN (select ID from songs WHERE isDownloaded = 0 and (source = ?1 OR source = ?2))) ORDER BY sortOrder, name", new object[] { (int)MediaSource.Subscription, (int)MediaSource.Advertisement }))
            {
                // The advertisement flag is taken from the row's source, so one query serves both
                // kinds of playlist.
                playlists.Add(SubscriptionPlaylist.Create(record, record.Source == (int)MediaSource.Advertisement));
            }
            return playlists;
        }

        /// <summary>
        /// Makes sure each given playlist has a row, without touching its songs. No genre lookup is
        /// passed, and none is needed when withItems is false.
        /// </summary>
        public void EnsureSpecialPlaylists(IEnumerable<IPlaylist> playlists)
        {
            foreach (IPlaylist playlist in playlists)
            {
                this.UpsertPlaylist(playlist, false);
            }
        }

        /// <summary>
        /// Rewrites only the sortOrder column, one statement per playlist. UpsertPlaylist does not
        /// treat a change to a non-negative sort order as a reason to rewrite.
        /// </summary>
        public void UpdateSortOrder(IEnumerable<IPlaylist> playlists)
        {
            foreach (IPlaylist playlist in playlists)
            {
                this.Database.Execute("UPDATE playlists SET sortOrder = ?2 WHERE key = ?1", playlist.Key, playlist.SortOrder);
            }
        }

        /// <summary>
        /// Returns every stored playlist whatever its source. Rows whose source
        /// CreatePlaylistFromRecord does not map return null and are skipped.
        /// </summary>
        public List<IPlaylist> SelectAllPlaylists()
        {
            List<IPlaylist> playlists = new List<IPlaylist>();
            foreach (var record in this.Database.Query<PlaylistDAO>("SELECT * FROM playlists ORDER BY sortOrder"))
            {
                var playlist = CreatePlaylistFromRecord(record);
                if (playlist != null)
                {
                    playlists.Add(playlist);
                }
            }
            return playlists;
        }

        public int SelectPlayableSongCount()
        {
            // The count is taken over join rows, so a downloaded song linked to two playlists adds
            // two. Songs that belong to no playlist add nothing.
            return this.Database.ExecuteScalar<int>($"SELECT COUNT(s.id) FROM songs AS s INNER JOIN playlists_songs as ps on s.id = ps.songID WHERE s.isDownloaded = 1 AND (s.source = {(int)MediaSource.Subscription} OR s.source = {(int)MediaSource.MusicLibrary})");
        }

        public int SelectMediaCountForPlayList(IPlaylist playlist)
        {
            // Counts only downloaded songs linked to the given playlist key.
            return this.Database.ExecuteScalar<int>("SELECT COUNT(s.id) FROM songs AS s INNER JOIN playlists_songs as ps on s.id = ps.songID WHERE s.isDownloaded = 1 AND ps.playlistKey = ?1", playlist.Key);
        }

        public List<IAudioMedia> SelectMediaForPlayList(IPlaylist playlist)
        {
            List<IAudioMedia> media = new List<IAudioMedia>();
            // playlistTrack is pulled from the join row along with the song columns, and the rows
            // are ordered by it, so the list follows the playlist's track order.
            foreach (var record in this.Database.Query<AudioMediaDAO>("SELECT s.*, ps.playlistTrack FROM songs AS s INNER JOIN playlists_songs as ps on s.id = ps.songID WHERE s.isDownloaded = 1 AND ps.playlistKey = ?1 ORDER BY ps.playlistTrack", playlist.Key))
            {
                var item = CreateMediaFromRecord(record);
                if (item != null)
                {
                    media.Add(item);
                }
            }
            return media;
        }

        /// <summary>
        /// Same join as SelectMediaForPlayList but for songs not yet downloaded. Records that do
        /// not convert to the undownloaded subscription type are dropped by the as-cast.
        /// </summary>
        public List<IUndownloadedSubscriptionAudioMedia> SelectUndownloadedMediaForPlaylist(SubscriptionPlaylist playlist)
        {
            List<IUndownloadedSubscriptionAudioMedia> items = new List<IUndownloadedSubscriptionAudioMedia>();
            foreach (var record in this.Database.Query<AudioMediaDAO>("SELECT s.*, ps.playlistTrack FROM songs AS s INNER JOIN playlists_songs as ps on s.id = ps.songID WHERE s.isDownloaded = 0 AND ps.playlistKey = ?1 ORDER BY ps.playlistTrack", playlist.Key))
            {
                var item = CreateMediaFromRecord(record) as IUndownloadedSubscriptionAudioMedia;
                if (item != null)
                {
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// Only genres linked to at least one downloaded song are listed, sorted by name.
        /// </summary>
        public List<Genre> SelectAllGenres()
        {
            List<Genre> genres = new List<Genre>();
            foreach (var record in this.Database.Query<GenreDAO>("SELECT * FROM genres WHERE id IN (SELECT genreID FROM songs_genres WHERE songID IN (SELECT id FROM songs WHERE isDownloaded = 1)) ORDER BY name"))
            {
                genres.Add(new Genre(record));
            }
            return genres;
        }

        /// <summary>
        /// Matches the exact stored name and only when a downloaded song carries that genre. It
        /// returns null for a null name or for no match.
        /// </summary>
        public Genre SelectGenre(string name)
        {
            if (name != null)
            {
                GenreDAO record = this.Database.Query<GenreDAO>("SELECT * FROM genres WHERE name = ?1 AND id IN (SELECT genreID FROM songs_genres WHERE songID IN (SELECT id FROM songs WHERE isDownloaded = 1)) LIMIT 1", name).FirstOrDefault();
                if (record != null)
                {
                    return new Genre(record);
                }
            }
            return null;
        }

        public List<Artist> SelectArtistsForGenre(Genre genre)
        {
            List<Artist> artists = new List<Artist>();
            // DISTINCT collapses repeated artist names into a single entry.
            foreach (var record in this.Database.Query<ArtistDAO>("SELECT DISTINCT artist FROM songs WHERE isDownloaded = 1 AND id IN (SELECT songID FROM songs_genres WHERE genreID = ?1) ORDER BY artist", genre.ID))
            {
                artists.Add(new Artist(record.Artist));
            }
            return artists;
        }

        public List<Album> SelectAlbumsForGenre(Genre genre)
        {
            List<Album> albums = new List<Album>();
            // Each distinct (artist, album) pair becomes an Album. These results are not merged by
            // CleanAlbums.
            foreach (var record in this.Database.Query<AlbumDAO>("SELECT DISTINCT artist, album FROM songs WHERE isDownloaded = 1 AND album IS NOT NULL AND id IN (SELECT songID FROM songs_genres WHERE genreID = ?1) ORDER BY album", genre.ID))
            {
                albums.Add(new Album(record.Album, record.Artist));
            }
            return albums;
        }

        public List<ISong> SelectSongsForGenre(Genre genre)
        {
            List<ISong> songs = new List<ISong>();
            // Only rows that convert to ISong are kept.
            foreach (var record in this.Database.Query<AudioMediaDAO>("SELECT * FROM songs WHERE isDownloaded = 1 AND id IN (SELECT songID FROM songs_genres WHERE genreID = ?1) ORDER BY title", genre.ID))
            {
                var audioMedia = CreateMediaFromRecord(record);
                if (audioMedia is ISong song)
                {
                    songs.Add(song);
                }
            }
            return songs;
        }

        public List<Genre> SelectGenresForSong(ISong song)
        {
            List<Genre> genres = new List<Genre>();
            // Unlike SelectAllGenres, this does not require the song to be downloaded.
            foreach (var record in this.Database.Query<GenreDAO>("SELECT DISTINCT * FROM genres WHERE id IN (SELECT genreID FROM songs_genres WHERE songID = ?1) ORDER BY name", song.ID))
            {
                genres.Add(new Genre(record));
            }
            return genres;
        }

        /// <summary>
        /// Downloaded songs with a positive beats-per-minute value, slowest first.
        /// </summary>
        public List<ISong> SelectSongsWithBPM()
        {
            List<ISong> songs = new List<ISong>();
            foreach (var record in this.Database.Query<AudioMediaDAO>("SELECT * FROM songs WHERE isDownloaded = 1 AND beatsPerMinute IS NOT NULL AND beatsPerMinute > 0 AND isDownloaded = 1 ORDER BY beatsPerMinute"))
            {
                var audioMedia = CreateMediaFromRecord(record);
                if (audioMedia is ISong song)
                {
                    songs.Add(song);
                }
            }
            return songs;
        }

        /// <summary>
        /// Each non-null filter adds an AND clause with the next parameter number. Example: artist
        /// null, album "X" and a genre give "album = ?1" and "genreID = ?2", with parameters ["X",
        /// genre ID].
        /// </summary>
        public List<ISong> SelectSongs(string artist, string album, Genre genre)
        {
            List<ISong> songs = new List<ISong>();

            string sql = "SELECT * FROM songs WHERE isDownloaded = 1";
            int parameterNumber = 0;
            List<object> parameters = new List<object>();

            // The compilation label is not a real artist value in the songs table. CleanAlbums
            // assigns it to merged albums, so filtering on it would match nothing, and it is
            // ignored like a null artist.
            if (artist != null && artist != Strings.CompilationAlbumName)
            {
                parameterNumber++;
                sql += $" AND artist = ?{parameterNumber}";
                parameters.Add(artist);
            }

            if (album != null)
            {
                parameterNumber++;
                sql += $" AND album = ?{parameterNumber}";
                parameters.Add(album);
            }

            if (genre != null)
            {
                parameterNumber++;
                sql += $" AND id IN (SELECT songID FROM songs_genres WHERE genreID = ?{parameterNumber})";
                parameters.Add(genre.ID);
            }

            sql += " ORDER BY title";

            // Rows that do not convert to ISong are skipped by the as-cast below.
            foreach (var record in this.Database.Query<AudioMediaDAO>(sql, parameters.ToArray()))
            {
                var song = CreateMediaFromRecord(record) as ISong;
                if (song != null)
                {
                    songs.Add(song);
                }
            }

            return songs;
        }

        public List<Album> SelectAllAlbums()
        {
            List<Album> albums = new List<Album>();
            foreach (var record in this.Database.Query<AlbumDAO>("SELECT DISTINCT artist, album FROM songs WHERE isDownloaded = 1 AND album IS NOT NULL ORDER BY album"))
            {
                albums.Add(new Album(record.Album, record.Artist));
            }

            // The query's ORDER BY album places equal titles next to each other, which CleanAlbums
            // depends on.
            albums = this.CleanAlbums(albums);

            return albums;
        }

        public List<Album> SelectAlbumsForArtist(Artist artist)
        {
            return this.SelectAlbumsForArtists(new Artist[] { artist });
        }

        /// <summary>
        /// An empty artist sequence runs no query and returns an empty list.
        /// </summary>
        public List<Album> SelectAlbumsForArtists(IEnumerable<Artist> artists)
        {
            List<Album> albums = new List<Album>();
            List<Artist> list = artists.ToList();
            if (list.Count > 0)
            {
                string sql;
                List<object> parameters = new List<object>();
                // A single artist is bound as a parameter. Several artists are written into the
                // SQL as a quoted, escaped IN list, so the parameter list stays empty.
                if (list.Count == 1)
                {
                    sql = "SELECT DISTINCT artist, album FROM songs WHERE isDownloaded = 1 AND artist = ?1 AND album IS NOT NULL ORDER BY album";
                    parameters.Add(list.First().Name);
                }
                else
                {
                    sql = "SELECT DISTINCT artist, album FROM songs WHERE isDownloaded = 1 AND album IS NOT NULL AND artist IN (" + this.BuildSelectInList(list.Select(artist => artist.Name)) + ") ORDER BY album";
                }

                foreach (var record in this.Database.Query<AlbumDAO>(sql, parameters.ToArray()))
                {
                    albums.Add(new Album(record.Album, record.Artist));
                }
            }

            albums = this.CleanAlbums(albums);
            return albums;
        }

        public List<Artist> SelectAllArtists()
        {
            List<Artist> artists = new List<Artist>();
            foreach (var record in this.Database.Query<ArtistDAO>("SELECT DISTINCT artist FROM songs WHERE isDownloaded = 1 ORDER BY artist"))
            {
                artists.Add(new Artist(record.Artist));
            }
            return artists;
        }

        /// <summary>
        /// The query is wrapped in % on both sides for a substring match through SQLite LIKE, which
        /// ignores case for ASCII letters. A % or _ typed by the user acts as a wildcard.
        /// </summary>
        public List<ISearchable> SearchArtists(string query)
        {
            List<ISearchable> artists = new List<ISearchable>();
            foreach (var record in this.Database.Query<ArtistDAO>("SELECT DISTINCT artist FROM songs WHERE artist IS NOT NULL AND isDownloaded = 1 AND artist LIKE ?1 ORDER BY artist", "%" + query + "%"))
            {
                artists.Add(new Artist(record.Artist));
            }
            return artists;
        }

        public List<ISearchable> SearchAlbums(string query)
        {
            List<ISearchable> albums = new List<ISearchable>();
            // Only album titles are matched against the query, not artist names.
            foreach (var record in this.Database.Query<AlbumDAO>("SELECT DISTINCT artist, album FROM songs WHERE artist IS NOT NULL AND album IS NOT NULL AND isDownloaded = 1 AND album LIKE ?1 ORDER BY album", "%" + query + "%"))
            {
                albums.Add(new Album(record.Album, record.Artist));
            }
            return albums;
        }

        public List<ISearchable> SearchSongs(string query)
        {
            List<ISearchable> songs = new List<ISearchable>();
            foreach (var record in this.Database.Query<AudioMediaDAO>("SELECT * FROM songs WHERE isDownloaded = 1 AND title LIKE ?1 ORDER BY title", "%" + query + "%"))
            {
                // Media that does not implement ISearchable is left out of the results.
                var song = CreateMediaFromRecord(record) as ISearchable;
                if (song != null)
                {
                    songs.Add(song);
                }
            }
            return songs;
        }

        public List<ISearchable> SearchPlaylists(string query)
        {
            List<ISearchable> searchablePlaylists = new List<ISearchable>();

            // Only non-aggregate playlists whose name matches and that hold at least one
            // downloaded song are returned.
            foreach (var record in this.Database.Query<PlaylistDAO>("SELECT * FROM playlists WHERE name LIKE ?1 AND isAggregate = 0 AND source != 6 AND key IN (SELECT playlistKey FROM playlists_songs WHERE songID IN (SELECT id FROM songs WHERE isDownloaded = 1)) ORDER BY sortOrder, name", "%" + query + "%"))
            {
                var playlist = CreatePlaylistFromRecord(record);
                if (playlist is ISearchable searchable)
                {
                    searchablePlaylists.Add(searchable);
                }
            }
            return searchablePlaylists;
        }

        /// <summary>
        /// Runs from the constructor and again from ResetDatabase after the file has been deleted.
        /// </summary>
        private void EnsureDatabase()
        {
            this.databasePath = Path.Combine(App.Instance.DocumentsFolder, "Library.sqlite");

            Log.Debug("Database path is " + this.databasePath);

            // Copy the default library if none is found
            if (!File.Exists(this.databasePath))
            {
                // The documents folder may not exist yet on first launch, and File.Copy needs the
                // target directory to exist.
                if (!Directory.Exists(App.Instance.DocumentsFolder))
                {
                    Directory.CreateDirectory(App.Instance.DocumentsFolder);
                }
                // The bundled Library.sqlite in the resources folder supplies the starting schema
                // and content.
                File.Copy(Path.Combine(App.Instance.ResourcesFolder, "Library.sqlite"), this.databasePath, true);
            }

            this.database = new SQLiteConnection(this.databasePath, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex);
            this.databaseAsync = new SQLiteAsyncConnection(this.databasePath, SQLiteOpenFlags.ReadOnly);
            // Releases any caller blocked in the Database or DatabaseAsync property.
            this.databaseLoaded.Set();
        }

        /// <summary>
        /// Shorthand that passes no genre lookup. Callers use it with withItems false, so the genre
        /// branch below is never reached from here.
        /// </summary>
        private bool UpsertPlaylist(IPlaylist playlist, bool withItems)
        {
            return this.UpsertPlaylist(playlist, withItems, null, out bool wasInserted);
        }

        /// <summary>
        /// Steps: add or rewrite the playlist row when needed, then, if withItems is set, add or
        /// refresh song rows and their genres, then rebuild the playlist's join rows. The return
        /// value is true when a playlist row was written, a song was inserted or a song's metadata
        /// was updated.
        /// </summary>
        private bool UpsertPlaylist(IPlaylist playlist, bool withItems, Dictionary<string, long> genreLookup, out bool wasInserted)
        {
            bool modified = false;
            bool shouldUpdatePlaylist = false;
            wasInserted = false;

            // A count of zero means no row has this key, so the playlist must be inserted, and the
            // caller learns this through wasInserted.
            if (this.Database.ExecuteScalar<int>("SELECT COUNT(*) as 'count' FROM playlists WHERE key = ?1", playlist.Key) == 0)
            {
                // Playlist isn't in database yet
                wasInserted = true;
                shouldUpdatePlaylist = true;
            }

            // An existing row is kept when the name matches and either its stored sortOrder is
            // non-negative or it equals the new one. Example: stored ("Run", 3) with incoming
            // ("Run", 5) gives a count of 1, so nothing is rewritten. Stored sortOrder -1 with
            // incoming 2 gives 0, so the row is rewritten.
            if (!shouldUpdatePlaylist)
            {
                // Playlist is in database, but with different values & not a reorder.
                shouldUpdatePlaylist = this.Database.ExecuteScalar<int>("SELECT COUNT(*) as 'count' FROM playlists WHERE (key = ?1 AND name = ?2 AND (sortOrder >= 0 OR sortOrder = ?3))",
                    playlist.Key,
                    playlist.Name,
                    playlist.SortOrder) == 0;
            }

            if (shouldUpdatePlaylist)
            {
                // Only SubscriptionPlaylist carries an aggregate flag, and every other kind is
                // stored as non-aggregate.
                this.Database.Execute("INSERT OR REPLACE INTO playlists (key, source, name, isAggregate, sortOrder) VALUES (?1, ?2, ?3, ?4, ?5)",
                    playlist.Key,
                    (int)playlist.Source,
                    playlist.Name,
                    playlist is SubscriptionPlaylist ? ((SubscriptionPlaylist)playlist).IsAggregate : false,
                    playlist.SortOrder);
                modified = true;
            }

            if (withItems)
            {
                List<IAudioMedia> items = playlist.Items;
                // Custom playlists skip the song upsert and reference songs that are assumed to
                // already exist. Their join rows are still rebuilt below.
                if (items.Count > 0 && !(playlist is CustomPlaylist))
                {
                    // Create existing media lookup by id.
                    Dictionary<string, IAudioMedia> existingMedia = new Dictionary<string, IAudioMedia>();
                    var ids = new List<string>();
                    foreach (var item in items)
                    {
                        ids.Add(item.ID);
                    }

                    // One query fetches every item already stored, instead of one lookup per item.
                    string sql = "SELECT * FROM songs WHERE id IN (" + this.BuildSelectInList(ids) + ")";
                    foreach (AudioMediaDAO record in this.Database.Query<AudioMediaDAO>(sql))
                    {
                        var audioMedia = this.CreateMediaFromRecord(record);
                        if (audioMedia != null)
                        {
                            // Keyed by ID, so repeated items in the playlist map to a single
                            // entry.
                            existingMedia[audioMedia.ID] = audioMedia;
                        }
                    }

                    foreach (var item in items)
                    {
                        string id = item.ID;
                        IAudioMedia existing = null;
                        existingMedia.TryGetValue(id, out existing);
                        if (existing == null)
                        {
                            // Song was not in the database yet.
                            MediaSource source = item is MusicLibrarySong ? MediaSource.MusicLibrary : MediaSource.Subscription;
                            // Only the three downloaded types start with isDownloaded set.
                            // Undownloaded subscription items are inserted with it clear.
                            bool isDownloaded = item is MusicLibrarySong || item is SubscriptionSong || item is SubscriptionAdvertisement;
                            // Non-song media gets nulls for the song-only columns. A missing title
                            // or artist is stored as the missing-metadata placeholder string.
                            this.Database.Execute($"INSERT INTO songs (id, source, title, isDownloaded, artist, album, duration, year, albumTrack, volumeOffset, composers, beatsPerMinute, isCompilation) VALUES (?1, ?2, ?3, ?4, ?5, ?6, ?7, ?8, ?9, ?10, ?11, ?12, ?13)",
                                id,
                                (int)source,
                                item.Title ?? Strings.MissingMetadataString,
                                isDownloaded,
                                (item as ISong)?.Artist ?? Strings.MissingMetadataString,
                                (item as ISong)?.Album,
                                item.Duration.TotalSeconds,
                                (item as ISong)?.Year,
                                (item as ISong)?.AlbumTrack,
                                item.VolumeOffset,
                                (item as ISong)?.Composers,
                                (item as ISong)?.BeatsPerMinute,
                                (item as ISong)?.IsCompilation
                                );
                            modified = true;
                        }
                        else if (existing is SubscriptionSong || existing is SubscriptionAdvertisement)
                        {
                            // Media may be downloaded, but a subscription audio media item is the more "up to date" record. Merge any relevant random properties into the SONG first.
                            if (((BaseSubscriptionAudioMedia)existing).UpdateMetadataFromMedia(item))
                            {
                                // The row is written only when UpdateMetadataFromMedia reports
                                // that the stored item changed, so a sync with unchanged metadata
                                // issues no UPDATE.
                                this.Database.Execute($"UPDATE songs SET title = ?2, artist = ?3, album = ?4, duration = ?5, year = ?6, albumTrack = ?7, volumeOffset = ?8, composers = ?9, beatsPerMinute = ?10, isCompilation = ?11 WHERE id = ?1",
                                    id,
                                    item.Title ?? Strings.MissingMetadataString,
                                    (item as ISong)?.Artist ?? Strings.MissingMetadataString,
                                    (item as ISong)?.Album,
                                    item.Duration.TotalSeconds,
                                    (item as ISong)?.Year,
                                    (item as ISong)?.AlbumTrack,
                                    item.VolumeOffset,
                                    (item as ISong)?.Composers,
                                    (item as ISong)?.BeatsPerMinute,
                                    (item as ISong)?.IsCompilation
                                    );
                                modified = true;
                            }
                        }

                        ISong song = item as ISong;
                        if (song != null)
                        {
                            List<string> genres = song.Genres;
                            // Genre links are replaced only when the incoming song lists genres.
                            // An empty or null list leaves the existing links in place.
                            if (genres != null && genres.Count > 0)
                            {
                                this.Database.Execute("DELETE FROM songs_genres WHERE songID = ?1", id);
                                foreach (var genreName in genres)
                                {
                                    long genreID = 0;
                                    // Lookup keys are upper-case invariant, so "Rock" and "ROCK"
                                    // share one genre row. A newly inserted genre is added to the
                                    // lookup straight away, so later songs in the same call reuse
                                    // its ID.
                                    if (genreLookup != null && !genreLookup.TryGetValue(genreName.ToUpperInvariant(), out genreID))
                                    {
                                        this.Database.Execute("INSERT INTO genres (name) VALUES (?1)", genreName);
                                        genreID = SQLite3.LastInsertRowid(this.Database.Handle);
                                        genreLookup[genreName.ToUpperInvariant()] = genreID;
                                    }
                                    this.Database.Execute("INSERT INTO songs_genres (songID, genreID) VALUES (?1, ?2)", id, genreID);
                                }
                            }
                        }

                    }
                }
                // Join rows are always deleted and then rebuilt in full, so the stored order and
                // membership match the items list exactly.
                this.Database.Execute("DELETE FROM playlists_songs WHERE playlistKey = ?1", playlist.Key);
                if (items.Count > 0)
                {
                    // Rows go into a batch of SELECT ... UNION SELECT statements with up to 250
                    // rows each. Example: 600 items make statements for items 0–249, 250–499 and
                    // 500–599.
                    const int maxItemsPerStatement = 250;
                    int itemTrack = 0;
                    // Values are written straight into the SQL text rather than bound, so single
                    // quotes are doubled to keep them inside the string literals.
                    string escapedKey = playlist.Key.Replace("'", "''");
                    StringBuilder sb = null;
                    bool isNewCommand = false; ;
                    for (int c = 0; c < items.Count; c++)
                    {
                        // Slice up the command based on the maximum number of inserts per command.
                        if (c % maxItemsPerStatement == 0)
                        {
                            if (sb != null)
                            {
                                // Insert previously built up command.
                                this.Database.Execute(sb.ToString());
                            }
                            isNewCommand = true;

                            // Start a new command
                            sb = new StringBuilder("INSERT INTO playlists_songs ");
                        }
                        IAudioMedia item = items[c];
                        // Editable playlists are renumbered 1..n in list order, while others keep
                        // each item's own PlaylistTrack.
                        if (playlist.CanEdit)
                        {
                            itemTrack++;
                        }
                        else
                        {
                            itemTrack = item.PlaylistTrack;
                        }

                        string escapedID = item.ID?.Replace("'", "''");
                        if (isNewCommand)
                        {
                            // Only the first SELECT names the columns. The UNION rows take their
                            // column names from it.
                            sb.Append($"SELECT '{escapedKey}' AS 'playlistKey', '{escapedID}' AS 'songID', {itemTrack} AS 'playlistTrack' ");
                        }
                        else
                        {
                            // UNION drops rows that are identical in key, ID and track, so a
                            // repeated item with the same track number is stored only once.
                            sb.Append($"UNION SELECT '{escapedKey}', '{escapedID}', {itemTrack} ");
                        }

                        isNewCommand = false;
                    }
                    this.Database.Execute(sb.ToString());
                }
            }
            return modified;
        }

        /// <summary>
        /// Returns null for any source other than subscription or music library, and callers skip
        /// those records.
        /// </summary>
        private IAudioMedia CreateMediaFromRecord(AudioMediaDAO record)
        {
            switch ((MediaSource)record.Source)
            {
                case MediaSource.Subscription:
                    // Advertisements are stored with the subscription source and are told apart
                    // only by their ID. Each branch then picks the downloaded or the undownloaded
                    // class from the isDownloaded flag.
                    if (BaseSubscriptionAudioMedia.IsAdvertisementID(record.ID))
                    {
                        return record.IsDownloaded ? (IAudioMedia)new SubscriptionAdvertisement(record) : new UndownloadedSubscriptionAdvertisement(record);
                    }
                    else
                    {
                        return record.IsDownloaded ? (IAudioMedia)new SubscriptionSong(record) : new UndownloadedSubscriptionSong(record);
                    }
                case MediaSource.MusicLibrary:
                    return new MusicLibrarySong(record);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Favourites, skipped and music-library-songs rows map to shared single instances, so
        /// every load returns the same object. Unknown sources give null.
        /// </summary>
        private IPlaylist CreatePlaylistFromRecord(PlaylistDAO record)
        {
            switch ((MediaSource)record.Source)
            {
                case MediaSource.Subscription:
                    return SubscriptionPlaylist.Create(record, false);
                case MediaSource.Advertisement:
                    return SubscriptionPlaylist.Create(record, true);
                case MediaSource.Favourites:
                    return FavouritesPlaylist.Instance;
                case MediaSource.Skipped:
                    return SkippedPlaylist.Instance;
                case MediaSource.MusicLibrarySongs:
                    return MusicLibrarySongsPlaylist.Instance;
                case MediaSource.MusicLibrary:
                    return new MusicLibraryPlaylist(record.Key);
                case MediaSource.Custom:
                    return new CustomPlaylist(record);
                default:
                    return null;
            }
        }

        private Dictionary<string, long> SelectAllGenresAsDictionary()
        {
            // Every genre row is looked up, including those linked only to songs not yet
            // downloaded, so a sync never inserts a second row for an existing name.
            List<GenreDAO> genres = this.Database.Query<GenreDAO>("SELECT * FROM genres");
            Dictionary<string, long> genreLookup = new Dictionary<string, long>(genres.Count);
            foreach (var genre in genres)
            {
                // Names that differ only in case collapse to one key, and the last row read wins.
                genreLookup[genre.Name.ToUpperInvariant()] = genre.ID;
            }
            return genreLookup;
        }

        /// <summary>
        /// Expects albums sorted by title. Consecutive entries with the same title collapse into
        /// the first one, and if their artists differ, that first entry's artist becomes the
        /// compilation label. Example: (Hits, A), (Hits, B), (Live, C) become (Hits, compilation),
        /// (Live, C).
        /// </summary>
        private List<Album> CleanAlbums(List<Album> albums)
        {
            List<Album> cleanedAlbums = new List<Album>(albums.Count);
            Album previousAlbum = null;
            foreach (var album in albums)
            {
                if (album.Title == previousAlbum?.Title)
                {
                    if (album.Artist != previousAlbum?.Artist)
                    {
                        // This changes the Album object already added to cleanedAlbums, so the
                        // list holds the relabelled entry.
                        previousAlbum.Artist = Strings.CompilationAlbumName;
                    }
                }
                else
                {
                    cleanedAlbums.Add(album);
                    previousAlbum = album;
                }
            }
            return cleanedAlbums;
        }

        /// <summary>
        /// Builds the body of a SQL IN list with each value quoted and its quotes doubled. Example:
        /// ["a", "O'Neil"] gives 'a','O''Neil'. An empty sequence gives an empty string.
        /// </summary>
        private string BuildSelectInList(IEnumerable<string> values)
        {
            StringBuilder sb = new StringBuilder();
            foreach (string value in values)
            {
                if (sb.Length > 0)
                {
                    sb.Append(",");
                }
                sb.Append("'" + value.Replace("'", "''") + "'");
            }
            return sb.ToString();
        }
    }
}
