/*
 * Downloads queued subscription media one item at a time into the documents folder, through a
 * single shared instance. Start runs a background pass in DownloadNextItem. The pass picks the
 * first undownloaded item of the first undownloaded playlist and streams it into a cache-folder
 * temp file through HTTPClient.DownloadMedia. It then hands the item to FinaliseMediaDownload,
 * which moves the file into place, marks it downloaded and starts the next pass. IsDownloading,
 * currentDownload and the lastPlaylist/lastMedia pair carry state between passes; the pair lets a
 * pass tell a playlist change or the end of the queue apart from ongoing work. Subscribers follow
 * progress, completion and failures through three events.
 */
using System;
using System.IO;
using WelbeBex.Xplat;

namespace tordaVel
{
	public class DownloadManager
	{
		/// <summary>
		/// Progress snapshot for subscribers; both percentages run from 0 to 100, not 0 to 1, as
		/// the 100f arguments and the bytes-times-100 calculation show.
		/// </summary>
		public class DownloadProgressEventArgs : EventArgs
		{
			public DownloadProgressEventArgs(Models.SubscriptionPlaylist playlist, float playlistPercentCompleted, Models.IUndownloadedSubscriptionAudioMedia media, float mediaPercentCompleted)
			{
				this.Playlist = playlist;
				this.PlaylistPercentCompleted = playlistPercentCompleted;
				this.Media = media;
				this.MediaPercentCompleted = mediaPercentCompleted;
			}

			public Models.SubscriptionPlaylist Playlist { get; private set; }
			public float PlaylistPercentCompleted { get; private set; }
			public Models.IUndownloadedSubscriptionAudioMedia Media { get; private set; }
			public float MediaPercentCompleted { get; private set; }
		}

		/// <summary>
		/// Pairs the item being fetched with the token source that Stop cancels to abort the HTTP
		/// read loop.
		/// </summary>
		private class Download
		{
			public Download(Models.IUndownloadedSubscriptionAudioMedia media)
			{
				this.Media = media;
			}

			public readonly System.Threading.CancellationTokenSource TokenSource = new System.Threading.CancellationTokenSource();
			public Models.IUndownloadedSubscriptionAudioMedia Media { get; private set; }

			public void Cancel()
			{
				this.TokenSource.Cancel();
			}
		}

		/// <summary>
		/// The playlist and item picked by the previous pass; null before the first item and again
		/// after the end of the queue is reported.
		/// </summary>
		Models.SubscriptionPlaylist lastPlaylist;
		Models.IUndownloadedSubscriptionAudioMedia lastMedia;
		/// <summary>
		/// Set only while an HTTP transfer runs, so Stop has something to cancel; cleared after
		/// both success and failure.
		/// </summary>
		Download currentDownload;
		/// <summary>
		/// Guards the check-and-set of IsDownloading at the start of each pass.
		/// </summary>
		readonly object isDownloadingLock = new object();
		/// <summary>
		/// Time of the last progress event, used to throttle reports to one per half second.
		/// </summary>
		DateTimeOffset lastProgressEvent;
		/// <summary>
		/// Time of the last error alert; further failures within 60 seconds raise no alert and
		/// schedule no retry.
		/// </summary>
		DateTimeOffset lastErrorAlert;

		private DownloadManager()
		{
		}

		private static readonly DownloadManager instance = new DownloadManager();

		public static DownloadManager Instance
		{
			get
			{
				return DownloadManager.instance;
			}
		}

		public bool IsDownloading { get; private set; }

		/// <summary>
		/// Requires a signed-in user and a network reachable under that user's cellular-download
		/// setting; the result says whether a pass was started, not whether anything got
		/// downloaded.
		/// </summary>
		public bool StartWithNetworkCheck()
		{
			if (Models.User.AuthenticatedUser != null && Network.IsReachable(Models.User.AuthenticatedUser.Client.EnableCellularDownloads))
			{
				this.Start();
				return true;
			}
			else
				return false;
		}

		private void Start()
		{
			if (Models.User.AuthenticatedUser != null)
				this.DownloadNextItem();
		}

		/// <summary>
		/// Cancelling makes the pending download throw, so the catch path still cleans up the temp
		/// file; a cancelled download is not retried, and the next Start fetches it again.
		/// </summary>
		public void Stop()
		{
			this.currentDownload?.Cancel();
			this.currentDownload = null;
			this.IsDownloading = false;
		}

		/// <summary>
		/// Adds up the sizes of files ending in .m4a or .mp3, in any letter case, directly inside
		/// the documents folder; subfolders are not scanned. HTTPClient.GetPlaylists sends this
		/// total as a request header.
		/// </summary>
		public long GetTotalBytesDownloaded()
		{
			long totalBytes = 0;
			var songsDirectory = new DirectoryInfo(App.Instance.DocumentsFolder);
			foreach (var file in songsDirectory.EnumerateFiles())
			{
				var extension = file.Extension?.ToUpperInvariant() ?? "";
				if (extension == ".M4A" || extension == ".MP3")
					totalBytes += file.Length;
			}

			return totalBytes;
		}

		public event EventHandler<DownloadProgressEventArgs> DownloadProgressChanged;
		/// <summary>
		/// Both playlist and media are dereferenced for the log line, so callers must pass non-null
		/// values.
		/// </summary>
		void OnDownloadProgressChanged(Models.SubscriptionPlaylist playlist, float playlistPercentCompleted, Models.IUndownloadedSubscriptionAudioMedia media, float mediaPercentCompleted)
		{
			Log.Verbose($"Downloaded {mediaPercentCompleted}% of {media.ID}, {playlistPercentCompleted}% of playlist '{playlist.Name}'.");
			this.DownloadProgressChanged?.Invoke(this, new DownloadProgressEventArgs(playlist, playlistPercentCompleted, media, mediaPercentCompleted));
		}

		public event EventHandler DownloadCompleted;
		void OnDownloadCompleted()
		{
			this.DownloadCompleted?.Invoke(this, null);
		}

		public event EventHandler<ErrorEventArgs> DownloadError;
		void OnDownloadError(string message)
		{
			this.DownloadError?.Invoke(this, new ErrorEventArgs(message));
		}

		/// <summary>
		/// Maps a destination path to a file of the same name in the cache folder, creating the
		/// folder if needed; FinaliseMediaDownload recomputes the same temp path from the final
		/// path.
		/// </summary>
		string GetTempFilePath(string fromFilePath)
		{
			var tempFile = new System.IO.FileInfo(Path.Combine(App.Instance.CacheFolder, Path.GetFileName(fromFilePath)));
			if (!tempFile.Directory.Exists)
				tempFile.Directory.Create();

			return tempFile.FullName;
		}

		/// <summary>
		/// Maps a temp path back to a file of the same name in the documents folder, creating the
		/// folder if needed.
		/// </summary>
		string GetFilePath(string fromTempFilePath)
		{
			var file = new FileInfo(Path.Combine(App.Instance.DocumentsFolder, Path.GetFileName(fromTempFilePath)));
			if (!file.Directory.Exists)
				file.Directory.Create();

			return file.FullName;
		}

		void DownloadNextItem()
		{
			// Runs on a low-priority background task; the IsDownloading flag below, checked and set
			// under a lock, is the only guard against two items being processed at once.
			Async.DoInBackground(AsyncTaskPriority.Low, async () =>
			{
				using (var log = new Log.Group(nameof(DownloadManager) + "." + nameof(DownloadNextItem) + "()", 60000))
				{
					lock (this.isDownloadingLock)
					{
						if (this.IsDownloading)
						{
							log.Info("Already downloading. Nothing to do.");
							return;
						}

						this.IsDownloading = true;
					}

					Models.SubscriptionPlaylist playlist = null;
					Models.IUndownloadedSubscriptionAudioMedia media = null;

					log.Info("Finding first media that needs downloading…");

					var playlists = DatabaseManager.Instance.SelectUndownloadedPlaylists();
					if (playlists.Count > 0)
					{
						playlist = playlists[0];
						var undownloadedMedia = playlist.UndownloadedItems;
						if (undownloadedMedia.Count > 0)
							media = undownloadedMedia[0];
					}

					// With no playlist left but a remembered lastPlaylist, the pass falls through
					// so the end of the queue is reported below.
					if (playlist == null && this.lastPlaylist == null)
					{
						// Nothing to download.
						log.Info("Nothing to download.");
						this.IsDownloading = false;
						return;
					}

					// Reports the previous item at 100% when the queue has no item left or the
					// first undownloaded playlist differs from the one last worked on.
					if (media == null || // No media in this playlist or ..
						this.lastPlaylist != null && playlist.Key != this.lastPlaylist.Key /* .. we've moved to next playlist */)
					{
						this.OnDownloadProgressChanged(this.lastPlaylist, 100f, this.lastMedia, 100f);

						// Posts a change event for the new first playlist, which is null when none
						// are left.
						if (playlist?.Key != this.lastPlaylist?.Key)
						{
							log.Info("We've moved on to another playlist.");
							PlaylistManager.Instance.PostChangeEvent(playlist);
						}

						// Clearing the remembered pair makes the next pass with an empty queue
						// stop at the nothing-to-download check instead of reporting completion
						// again.
						if (media == null && this.lastPlaylist != null)
						{
							log.Info("Download has finished.");

							// No more undownloaded media.
							this.lastPlaylist = null;
							this.lastMedia = null;
							this.IsDownloading = false;
							this.OnDownloadCompleted();
						}
					}

					if (media != null)
					{
						log.Info($"We've got some media that possibly needs downloading: <{media.ID}> '{media.Title}'…");

						// Remembered before the item is finalised, which starts the next pass, so that
						// pass can detect a playlist change and report the finished item at 100%.
						this.lastPlaylist = playlist;
						this.lastMedia = media;

						// The item ID is used as the file name, so an ID shared by several
						// playlists maps to one file.
						var filePath = Path.Combine(App.Instance.DocumentsFolder, media.ID);

						if (File.Exists(filePath))
						{
							log.Info($"File already exists (probably shared with another playlist), no point in downloading again.");
							this.FinaliseMediaDownload(media, playlist, filePath, true);
							this.OnDownloadProgressChanged(playlist, playlist.PercentDownloaded, media, 100f);
						}
						else
						{
							log.Info($"File doesn't exist - download.");

							// Published before the transfer so Stop can cancel it; the local copy
							// lets the catch block still check for cancellation after the field is
							// cleared.
							var download = this.currentDownload = new Download(media);

							try
							{
								// The file is written under the cache folder and moved into
								// documents only once complete, so a partial download never sits
								// under its final name.
								using (var fs = File.OpenWrite(GetTempFilePath(filePath)))
								{
									log.Info($"Starting download request for <{media.ID}>…");
									await HTTPClient.DownloadMedia(media.ID, fs, download.TokenSource.Token,
										(bytesDownloaded, totalBytes) =>
										{
											// Without a Content-Length header totalBytes is -1 and
											// no progress is reported. Otherwise a report goes out
											// at most every half second, plus when the count
											// reaches the total; for example, 1,500,000 of
											// 6,000,000 bytes reports 25%.
											if (totalBytes > 0)
											{
												if (bytesDownloaded == totalBytes || DateTimeOffset.Now - this.lastProgressEvent > TimeSpan.FromSeconds(0.5))
												{
													this.OnDownloadProgressChanged(playlist, playlist.PercentDownloaded, media, bytesDownloaded / (float)totalBytes * 100f);
													this.lastProgressEvent = DateTimeOffset.Now;
												}
											}
										});
									log.Info($"Finished download request for <{media.ID}>.");

									this.currentDownload = null;
								}

								// Runs after the using block has closed the stream, so the temp
								// file is free to be moved.
								this.FinaliseMediaDownload(media, playlist, filePath, true);
							}
							catch (Exception ex)
							{
								log.Error($"Download failed for <{media.ID}>.", ex);

								// Finalising as unsuccessful clears IsDownloading without marking
								// the item downloaded in the database, so a later pass picks it up
								// again.
								this.currentDownload = null;
								var startNextDownload = true;
								this.FinaliseMediaDownload(media, playlist, filePath, false);

								// A download cancelled by Stop is no failure: no alert and no restart.
								if (Models.User.AuthenticatedUser != null && !download.TokenSource.IsCancellationRequested)
								{
									if (startNextDownload)
									{
										// Alerts and retries only when the network is reachable
										// and 60 seconds have passed since the last alert.
										// Otherwise downloading stays stopped until Start is
										// called again; the retry itself goes through Start after
										// 10 seconds.
										if (Network.IsReachable(Models.User.AuthenticatedUser.Client.EnableCellularDownloads) &&
											(DateTimeOffset.Now - this.lastErrorAlert) > TimeSpan.FromSeconds(60))
										{
											this.lastErrorAlert = DateTimeOffset.Now;
											var retrySeconds = 10;
											log.Info($"Letting user know that download failed, then scheduling a download restart in {retrySeconds} seconds.");

											this.OnDownloadError(Strings.DownloadErrorAlertMessage);
											Async.DoAfter(retrySeconds, () => this.Start());
										}
									}
									else
										this.DownloadNextItem();
								}
							}
						}
					}
				}
			});
		}

		/// <summary>
		/// On success, moves the temp file into place, or deletes it if the destination already
		/// exists. It then marks the item downloaded, drops the playlist's cached items, clears
		/// IsDownloading and starts the next pass. Move and delete failures are only logged, so the
		/// item is marked downloaded regardless. On failure, only the temp file is removed and the
		/// flag cleared.
		/// </summary>
		void FinaliseMediaDownload(Models.IUndownloadedSubscriptionAudioMedia media, Models.SubscriptionPlaylist playlist, string filePath, bool successful)
		{
			using (var log = new Log.Group(nameof(FinaliseMediaDownload), 250))
			{
				var tempFilePath = this.GetTempFilePath(filePath);

				if (successful)
				{
					if (!File.Exists(filePath))
					{
						try
						{
							File.Move(tempFilePath, filePath);
						}
						catch (Exception ex)
						{
							log.Warning("Failed to move download file: " + tempFilePath, ex);
						}
					}
					else
					{
						try
						{
							File.Delete(tempFilePath);
						}
						catch (Exception ex)
						{
							log.Warning("Failed to delete temp download file: " + tempFilePath, ex);
						}
					}

					log.Info("Successfully moved downloaded media file into place at " + filePath + ".");

					DatabaseManager.Instance.MarkMediaAsDownloaded(media.ID, true);

					playlist.KillItemCache();

					// Cleared before DownloadNextItem so the next pass is not turned away by its
					// own already-downloading check.
					this.IsDownloading = false;
					PlaylistManager.Instance.PostChangeEvent(playlist);

					this.DownloadNextItem();
				}
				else
				{
					try
					{
						File.Delete(tempFilePath);
					}
					catch (Exception ex)
					{
						log.Warning("Failed to delete temp download file: " + tempFilePath, ex);
					}

					this.IsDownloading = false;
				}
			}
		}
	}
}
