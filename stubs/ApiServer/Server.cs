// Stands in for the streaming service's HTTP API (v1, and the v2 jukebox calls): every answer is worked out from the data folder and the request.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace ApiServer
{
	/// <summary>
	/// Serves http://127.0.0.1:port/ from a data folder holding users.json, playlists.json,
	/// songs.json, versions.json and the audio files in Audio/. The data is read on every request,
	/// so a change to the folder shows at once; what clients send is kept in the collections below.
	/// </summary>
	public class Server : IDisposable
	{
		readonly string dataFolder;
		readonly HttpListener listener = new HttpListener();
		int nextJukeboxRequestID = 1;

		/// <summary>
		/// Messages sent to /v1/enquiry.
		/// </summary>
		public ConcurrentQueue<JObject> Enquiries { get; } = new ConcurrentQueue<JObject>();

		/// <summary>
		/// Each event of the arrays sent to /v1/tracked-events, with the sender's username added.
		/// </summary>
		public ConcurrentQueue<JObject> TrackedEvents { get; } = new ConcurrentQueue<JObject>();

		/// <summary>
		/// Playback reports sent to /v1/songs/{id}/playback, as { username, songID }.
		/// </summary>
		public ConcurrentQueue<JObject> PlaybackEvents { get; } = new ConcurrentQueue<JObject>();

		/// <summary>
		/// The upcoming songs each device last published, by device ID.
		/// </summary>
		public ConcurrentDictionary<string, JArray> UpcomingSongs { get; } = new ConcurrentDictionary<string, JArray>();

		/// <summary>
		/// Jukebox requests not yet fetched by their device, by device ID.
		/// </summary>
		readonly ConcurrentDictionary<string, ConcurrentQueue<JObject>> jukeboxRequests = new ConcurrentDictionary<string, ConcurrentQueue<JObject>>();

		public Server(string dataFolder)
		{
			this.dataFolder = dataFolder;
		}

		/// <summary>
		/// Starts listening on 127.0.0.1 and answers each request on the thread pool.
		/// </summary>
		public void Start(int port)
		{
			listener.Prefixes.Add($"http://127.0.0.1:{port}/");
			listener.Start();

			Task.Run(async () =>
			{
				while (listener.IsListening)
				{
					HttpListenerContext context;
					try
					{
						context = await listener.GetContextAsync();
					}
					catch (Exception)
					{
						return;
					}
					var _ = Task.Run(() => Handle(context));
				}
			});
		}

		public void Dispose()
		{
			listener.Close();
		}

		/// <summary>
		/// Answers one request; an unexpected fault answers 500 with its message.
		/// </summary>
		public void Handle(HttpListenerContext context)
		{
			var response = context.Response;
			try
			{
				Route(context.Request, response);
			}
			catch (Exception ex)
			{
				Write(response, 500, new JObject { ["description"] = ex.Message });
			}
			finally
			{
				Console.WriteLine($"{context.Request.HttpMethod} {context.Request.Url.AbsolutePath} {response.StatusCode}");
				response.Close();
			}
		}

		void Route(HttpListenerRequest request, HttpListenerResponse response)
		{
			var method = request.HttpMethod;
			var path = request.Url.AbsolutePath.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();

			if (method == "GET" && Is(path, "v1", "updatecheck"))
			{
				Write(response, 200, new JObject { ["action"] = UpdateAction(request.Headers["X-BuildVersionString"]) });
				return;
			}

			if (path[0] == "v1")
			{
				var account = Authenticate(request.Headers["Authorization"]);
				if (account == null)
				{
					Write(response, 401, new JObject { ["description"] = "The e-mail address or password you entered is incorrect." });
					return;
				}
				var username = (string)account["user"]["username"];

				if (method == "GET" && Is(path, "v1", "users", "me"))
					Write(response, 200, account["user"]);
				else if (method == "GET" && Is(path, "v1", "playlists"))
					Playlists(request, response, account);
				else if (method == "GET" && path.Length == 3 && path[1] == "songs")
					Song(response, path[2]);
				else if (method == "PUT" && path.Length == 4 && path[1] == "songs" && path[3] == "playback")
				{
					PlaybackEvents.Enqueue(new JObject { ["username"] = username, ["songID"] = path[2] });
					Write(response, 204, null);
				}
				else if (method == "PUT" && Is(path, "v1", "tracked-events"))
				{
					foreach (JObject trackedEvent in (JArray)ReadBody(request))
					{
						trackedEvent["username"] = username;
						TrackedEvents.Enqueue(trackedEvent);
					}
					Write(response, 204, null);
				}
				else if (method == "POST" && Is(path, "v1", "enquiry"))
				{
					var enquiry = (JObject)ReadBody(request);
					enquiry["username"] = username;
					Enquiries.Enqueue(enquiry);
					Write(response, 204, null);
				}
				else
					Write(response, 404, new JObject { ["description"] = "Not found." });
				return;
			}

			// v2: /devices/{udid}/jukebox-requests and /devices/{udid}/upcoming-songs
			if (path.Length == 3 && path[0] == "devices")
			{
				var deviceID = path[1];
				var requests = jukeboxRequests.GetOrAdd(deviceID, _ => new ConcurrentQueue<JObject>());

				if (method == "GET" && path[2] == "jukebox-requests")
				{
					// A request is handed to its device once.
					var delivered = new JArray();
					while (requests.TryDequeue(out var songRequest))
						delivered.Add(songRequest);
					Write(response, 200, delivered);
					return;
				}
				if (method == "POST" && path[2] == "jukebox-requests")
				{
					// What a store's jukebox sends when a customer asks for a song: { songID, userID }.
					var songRequest = (JObject)ReadBody(request);
					songRequest["id"] = System.Threading.Interlocked.Increment(ref nextJukeboxRequestID) - 1;
					requests.Enqueue(songRequest);
					Write(response, 201, songRequest);
					return;
				}
				if (method == "PUT" && path[2] == "upcoming-songs")
				{
					UpcomingSongs[deviceID] = (JArray)ReadBody(request);
					Write(response, 204, null);
					return;
				}
			}

			Write(response, 404, new JObject { ["description"] = "Not found." });
		}

		/// <summary>
		/// "Upgrade" below the minimum version, "Warning" below the latest, else "None".
		/// </summary>
		string UpdateAction(string clientVersion)
		{
			var versions = ReadData("versions.json");
			if (!Version.TryParse(clientVersion ?? "", out var version))
				return "None";
			if (version < Version.Parse((string)versions["minimumVersion"]))
				return "Upgrade";
			if (version < Version.Parse((string)versions["latestVersion"]))
				return "Warning";
			return "None";
		}

		/// <summary>
		/// The account in users.json whose username (case ignored) and password match a Basic
		/// Authorization header, or null.
		/// </summary>
		JObject Authenticate(string authorization)
		{
			if (authorization == null || !authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
				return null;

			var credentials = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
			var colon = credentials.IndexOf(':');
			if (colon < 0)
				return null;
			var username = credentials.Substring(0, colon);
			var password = credentials.Substring(colon + 1);

			return ReadData("users.json").Children<JObject>().FirstOrDefault(account =>
				string.Equals((string)account["user"]["username"], username, StringComparison.OrdinalIgnoreCase) &&
				(string)account["password"] == password);
		}

		/// <summary>
		/// The account's playlists, each item described from its file and songs.json. The
		/// X-Disk-Space-Limit-Reached header is sent when the songs already held reach the
		/// account's diskSpaceLimit, or when the free space can't take the files not yet held.
		/// </summary>
		void Playlists(HttpListenerRequest request, HttpListenerResponse response, JObject account)
		{
			var keys = account["playlists"].Values<string>().ToList();
			var songs = (JObject)ReadData("songs.json");
			var songsURL = $"{request.Url.Scheme}://{request.Url.Authority}/v1/songs/";

			var playlists = new JArray();
			var fileSizes = new System.Collections.Generic.Dictionary<string, long>();
			foreach (JObject data in ReadData("playlists.json").Children<JObject>().Where(p => keys.Contains((string)p["key"])))
			{
				var playlist = (JObject)data.DeepClone();
				var items = new JArray();
				var track = 0;
				foreach (var fileName in data["items"].Values<string>())
				{
					var bytes = File.ReadAllBytes(AudioPath(fileName));
					fileSizes[fileName] = bytes.Length;

					var item = new JObject
					{
						["url"] = songsURL + Uri.EscapeDataString(fileName),
						["duration"] = Mp3Duration(bytes),
						["playlistTrack"] = ++track,
						["fileSize"] = bytes.Length,
						["fileHash"] = MD5Hex(bytes),
					};
					if (songs[fileName] is JObject metadata)
						item.Merge(metadata);
					items.Add(item);
				}
				playlist["items"] = items;
				playlists.Add(playlist);
			}

			var songsSpace = long.TryParse(request.Headers["X-SP-SONGS-SPACE"], out var held) ? held : 0;
			var limit = (long?)account["diskSpaceLimit"];
			var limitReached = (limit != null && songsSpace >= limit)
				|| (long.TryParse(request.Headers["X-FREE-SPACE"], out var free) && free < fileSizes.Values.Sum() - songsSpace);
			if (limitReached)
				response.Headers["X-Disk-Space-Limit-Reached"] = "true";

			Write(response, 200, playlists);
		}

		void Song(HttpListenerResponse response, string fileName)
		{
			var path = AudioPath(fileName);
			if (Path.GetFileName(fileName) != fileName || !File.Exists(path))
			{
				Write(response, 404, new JObject { ["description"] = "No such song." });
				return;
			}

			var bytes = File.ReadAllBytes(path);
			response.StatusCode = 200;
			response.ContentType = "audio/mpeg";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		string AudioPath(string fileName)
		{
			return Path.Combine(dataFolder, "Audio", fileName);
		}

		JToken ReadData(string fileName)
		{
			return JToken.Parse(File.ReadAllText(Path.Combine(dataFolder, fileName)), new JsonLoadSettings { CommentHandling = CommentHandling.Ignore });
		}

		static JToken ReadBody(HttpListenerRequest request)
		{
			using (var reader = new StreamReader(request.InputStream, Encoding.UTF8))
				return JToken.Parse(reader.ReadToEnd());
		}

		static bool Is(string[] path, params string[] expected)
		{
			return path.SequenceEqual(expected);
		}

		static void Write(HttpListenerResponse response, int statusCode, JToken body)
		{
			response.StatusCode = statusCode;
			if (body == null)
				return;

			var bytes = Encoding.UTF8.GetBytes(body.ToString(Formatting.None));
			response.ContentType = "application/json; charset=utf-8";
			response.ContentLength64 = bytes.Length;
			response.OutputStream.Write(bytes, 0, bytes.Length);
		}

		static string MD5Hex(byte[] bytes)
		{
			using (var md5 = MD5.Create())
				return string.Concat(md5.ComputeHash(bytes).Select(b => b.ToString("x2")));
		}

		/// <summary>
		/// Length in seconds of an MPEG audio layer III file, from its frame headers (after any
		/// ID3v2 tag).
		/// </summary>
		static double Mp3Duration(byte[] data)
		{
			int[] mpeg1Bitrates = { 0, 32, 40, 48, 56, 64, 80, 96, 112, 128, 160, 192, 224, 256, 320 };
			int[] mpeg2Bitrates = { 0, 8, 16, 24, 32, 40, 48, 56, 64, 80, 96, 112, 128, 144, 160 };
			int[] sampleRates = { 44100, 48000, 32000 };

			var i = 0;
			if (data.Length > 10 && data[0] == 'I' && data[1] == 'D' && data[2] == '3')
				i = 10 + ((data[6] & 0x7F) << 21 | (data[7] & 0x7F) << 14 | (data[8] & 0x7F) << 7 | (data[9] & 0x7F));

			var seconds = 0d;
			while (i + 4 <= data.Length && data[i] == 0xFF && (data[i + 1] & 0xE0) == 0xE0)
			{
				var version = (data[i + 1] >> 3) & 3; // 3: MPEG-1, 2: MPEG-2, 0: MPEG-2.5
				var bitrateIndex = data[i + 2] >> 4;
				var rateIndex = (data[i + 2] >> 2) & 3;
				if (version == 1 || bitrateIndex == 0 || bitrateIndex == 15 || rateIndex == 3)
					break;

				var sampleRate = sampleRates[rateIndex] >> (version == 3 ? 0 : version == 2 ? 1 : 2);
				var samples = version == 3 ? 1152 : 576;
				var bitrate = (version == 3 ? mpeg1Bitrates : mpeg2Bitrates)[bitrateIndex] * 1000;

				seconds += (double)samples / sampleRate;
				i += samples / 8 * bitrate / sampleRate + ((data[i + 2] >> 1) & 1);
			}
			return seconds;
		}
	}
}
