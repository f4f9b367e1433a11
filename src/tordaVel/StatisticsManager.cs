/*
 * Records playback and song events for subscription content in memory, mirrors them to Events.json
 * in the app's documents folder, and uploads them on request. The single instance is created by
 * the static constructor, and its constructor loads the file on a background task. Until that load
 * creates the list, tracking adds nothing, because the list is still null. Each change to the list
 * is followed by a background save of the whole list, and a successful upload removes the events
 * it sent. The padlock object guards list changes, the upload snapshot and file writes.
 */
using System;
using System.IO;
using System.Collections.Generic;
using WelbeBex.Xplat;
using tordaVel.Models;

namespace tordaVel
{
    public class StatisticsManager
    {
        static readonly StatisticsManager instance;
        
        /// <summary>
        /// Rebuilt from the documents folder on each read. Loading, saving and the delete after a
        /// failed load all use this path.
        /// </summary>
        public static string ArchivePath
        {
            get { return Path.Combine(App.Instance.DocumentsFolder, "Events.json"); }
        }

        /// <summary>
        /// Null until the background load assigns it, and never set back to null afterwards, so the
        /// upload's null check at its start also covers the later removal.
        /// </summary>
        List<TrackedEvent> trackedEvents;
        readonly object padlock = new object();

        StatisticsManager()
        {
            // Loading runs off the calling thread, so the first access to Instance doesn't wait on
            // file I/O.
            Async.DoInBackground(() => LoadTrackedEvents());
        }

        static StatisticsManager()
        {
            instance = new StatisticsManager();
        }

        public static StatisticsManager Instance
        {
            get { return instance; }
        }

        public void TrackMediaPlayback(IAudioMedia media)
        {
            // Only subscription media are recorded; the event data is the file name part of the ID.
            if (media is BaseSubscriptionAudioMedia)
                TrackEvent(EventType.MediaPlayed, Path.GetFileName(media.ID));
        }

        public void TrackSongFavourite(ISong song)
        {
            if (song is SubscriptionSong)
                TrackEvent(EventType.SongFavourited, Path.GetFileName(song.ID));
        }

        public void TrackSongSkip(ISong song)
        {
            if (song is SubscriptionSong)
                TrackEvent(EventType.SongSkipped, Path.GetFileName(song.ID));
        }
        
        public void TrackFailedPlayback(ISong song)
        {
            if (song is SubscriptionSong)
                TrackEvent(EventType.SongPlaybackFailed, Path.GetFileName(song.ID));
        }

        /// <summary>
        /// These numbers are written as "type" in the JSON file and read back, so existing members
        /// must keep their values.
        /// </summary>
        public enum EventType
        {
            MediaPlayed = 1,
            SongFavourited = 2,
            SongSkipped = 3,
            SongPlaybackFailed = 4
        }

        public class TrackedEvent
        {
            public EventType Type { get; set; }
            public DateTimeOffset Timestamp { get; set; }
            public string Data { get; set; }
        }
        
        void TrackEvent(EventType type, string data)
        {
            try
            {
				// The padlock serializes every use of the list as well as the file writes.
				lock (padlock)
				{
					trackedEvents?.Add(new TrackedEvent()
					{
						Type = type,
						Timestamp = DateTimeOffset.UtcNow,
						Data = data
					});
				}
				// Every tracked event schedules a full rewrite of the file. Saves take the
				// padlock, so they run one at a time, and each writes the list as it is when it
				// runs.
				Async.DoInBackground(() => SaveTrackedEvents());
            }
            catch (Exception ex)
            {
                Log.Warning("Failed to track event.", ex);
            }
        }

        /// <summary>
        /// Declared async void, so callers can't await it or observe its failures; exceptions
        /// inside the try are logged here.
        /// </summary>
        public async void UploadTrackedEvents()
        {
            if (trackedEvents != null && trackedEvents.Count > 0)
            {
                try
                {
                    List<TrackedEvent> uploadedEvents;
                    lock (padlock)
                    {
                        // The copy is taken under the lock so the upload sends a fixed snapshot
                        // while tracking goes on.
                        uploadedEvents = new List<TrackedEvent>(trackedEvents);
                    }
                    await HTTPClient.UploadTrackedEvents(uploadedEvents.ToJSONArray());
                    // Only the events sent are removed, after a successful upload, so on failure
                    // they stay queued for the next attempt, and events tracked meanwhile are kept.
                    lock (padlock)
                    {
                        // TrackedEvent doesn't override equality, so matching is by reference and
                        // an identical event tracked during the upload is kept. Example: 3 events
                        // are sent, 1 more arrives meanwhile, and 1 remains afterwards.
                        trackedEvents.RemoveAll(new HashSet<TrackedEvent>(uploadedEvents).Contains);
                    }
                    Async.DoInBackground(() => SaveTrackedEvents());
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to upload events.", ex);
                }
            }
        }

        void LoadTrackedEvents()
        {
            // The list is created before the file is read, so events tracked during the load are
            // added alongside the loaded ones.
            trackedEvents = new List<TrackedEvent>();
            try
            {
                Log.Info("Loading events JSON file...");
                if (File.Exists(ArchivePath))
                {
                    // A file that can't be read as a JSON array ends up in the outer catch, which
                    // deletes it; a single bad entry is only logged and skipped.
                    foreach (JSONObject json in JSONArray.ReadFromFile(ArchivePath).AsObjects())
                    {
                        try
                        {
							lock (padlock)
							{
								// An entry whose type or timestamp has no value throws at .Value
								// and is skipped by the catch below.
								trackedEvents.Add(new TrackedEvent()
								{
									Type = (EventType)json.GetInt("type").Value,
									Timestamp = json.GetDate("timestamp").Value,
									Data = json.GetString("data")
								});
							}
                        }
                        catch (Exception ex)
                        {
                            Log.Error("Failed to parse event from stored JSON file.", ex);
                        }
                    }
                }
                else
                    Log.Info("No events JSON file to load.");
            }
            catch (Exception ex)
            {
                Log.Warning("Failed to load events from stored JSON file.", ex);

                Log.Info("Deleting possible corrupt events JSON file...");
                try
                {
                    // Deleting lets the next load start empty instead of failing on the same file.
                    // Events already in the list stay in memory and are written back by the next
                    // save.
                    File.Delete(ArchivePath);
                }
                catch (Exception ex2)
                {
                    Log.Warning("Failed to delete events JSON file.", ex2);
                }
            }
        }

        void SaveTrackedEvents()
        {
            // Converting and writing inside the lock keeps the list from changing mid-write and
            // stops two saves from writing the file at once.
            lock (padlock)
            {
                try
                {
                    // With no list yet nothing is written, so an early save can't replace the
                    // stored file with an empty one.
                    trackedEvents?.ToJSONArray().WriteToFile(ArchivePath);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to save events to stored JSON file.", ex);
                }
            }
        }    
    }

    static class TrackedEventExtensions
    {
        /// <summary>
        /// Builds one JSON object per event with the keys type, timestamp and data, the same keys
        /// LoadTrackedEvents reads. An event that fails to convert is logged and left out, and a
        /// null list gives an empty array.
        /// </summary>
        public static JSONArray ToJSONArray(this List<StatisticsManager.TrackedEvent> events)
        {
            JSONArray json = new JSONArray();
            events?.ForEach(evt =>
            {
                try
                {
                    var j = new JSONObject();
                    j.SetInt("type", (int)evt.Type);
                    j.SetDate("timestamp", evt.Timestamp);
                    j.SetString("data", evt.Data);
                    json.AddObject(j);
                }
                catch (Exception ex)
                {
                    Log.Error("Failed to convert events JSON object.", ex);
                }
            });
            return json;
        }
    }
}
