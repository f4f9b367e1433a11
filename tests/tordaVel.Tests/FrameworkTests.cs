/*
 * These tests check framework pieces without the API server: JSON reading and writing,
 * HTTPRequest, cancellation of a request, lookup of list binder callbacks, log groups and the LRU
 * cache. The nested TestServer listens on a loopback port found by FreePort and records each
 * request's headers and body in Requests. It then answers with the status and body that the test's
 * handler returns, always labelled as UTF-8 JSON. Each HTTP test creates its own server and
 * disposes it at the end. The log test points Serilog's static logger at a ListSink and puts the
 * previous logger back afterwards.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Serilog.Core;
using Serilog.Events;
using WelbeBex.Xplat;
using WelbeBex.Xplat.UI;
using WelbeBex.Xplat.Windows;
using Xunit;

namespace tordaVel.Tests
{
	public class FrameworkTests
	{
		[Fact]
		public void JSONReadsApiBodiesAndRoundTripsTheEventsFile()
		{
			// The body covers each getter: a long beyond int range, a negative float, a bool, a
			// string array, a nested object, a null and a timestamp with an offset; it is encoded
			// as UTF-16, so Parse has to use the encoding it is given.
			var body = "{\"id\":7,\"title\":\"Café\",\"fileSize\":12345678901,\"volumeOffset\":-1.5,\"duration\":215.25,"
				+ "\"isCompilation\":true,\"genres\":[\"Pop\",\"Rock\"],\"store\":{\"name\":\"Main St\"},\"album\":null,"
				+ "\"timestamp\":\"2024-05-01T09:30:00+02:00\"}";
			var json = JSONObject.Parse(Encoding.Unicode.GetBytes(body), Encoding.Unicode);

			Assert.Equal(7, json.GetInt("id"));
			Assert.Equal("Café", json.GetString("title"));
			Assert.Equal(12345678901L, json.GetLong("fileSize"));
			Assert.Equal(-1.5f, json.GetFloat("volumeOffset"));
			Assert.Equal(215.25, json.GetDouble("duration"));
			Assert.True(json.GetBool("isCompilation"));
			Assert.Equal(new[] { "Pop", "Rock" }, json.GetArrayOfStrings("genres"));
			Assert.Equal("Main St", json.GetObject("store").GetString("name"));
			Assert.Equal("2024-05-01T09:30:00+02:00", json.GetString("timestamp"));
			// DateTimeOffset equality compares instants, so this only checks that 09:30+02:00 is
			// 07:30 UTC, not that the offset was kept.
			Assert.Equal(new DateTimeOffset(2024, 5, 1, 7, 30, 0, TimeSpan.Zero), json.GetDate("timestamp"));
			// Absent keys and null values read as null; absent arrays as empty.
			Assert.Null(json.GetString("album"));
			Assert.Null(json.GetInt("year"));
			Assert.Null(json.GetBool("disableRepeat"));
			Assert.Null(json.GetObject("logoImage"));
			Assert.Null(json.GetDate("lastLogin"));
			Assert.Empty(json.GetArrayOfStrings("composers"));
			// A top-level array can't be parsed as a JSONObject.
			Assert.Throws<InvalidCastException>(() => JSONObject.Parse(Encoding.UTF8.GetBytes("[1]"), Encoding.UTF8));

			// StatisticsManager's Events.json: written, read back, every value kept.
			var timestamp = new DateTimeOffset(2024, 5, 1, 9, 30, 0, 123, TimeSpan.FromHours(2)).AddTicks(4567);
			var events = new JSONArray();
			var first = new JSONObject();
			first.SetInt("type", 2);
			first.SetDate("timestamp", timestamp);
			first.SetString("data", "song-1");
			events.AddObject(first);
			var second = new JSONObject();
			second.SetInt("type", 0);
			second.SetDate("timestamp", timestamp);
			// A null value is written and must read back as null.
			second.SetString("data", null);
			events.AddObject(second);

			var path = Path.Combine(Path.GetTempPath(), "Events-" + Guid.NewGuid().ToString("N") + ".json");
			try
			{
				events.WriteToFile(path);
				// The file opens directly with '[', so no byte order mark is written before the
				// JSON.
				Assert.Equal((byte)'[', File.ReadAllBytes(path)[0]);
				var read = JSONArray.ReadFromFile(path).AsObjects().ToList();
				Assert.Equal(new int?[] { 2, 0 }, read.Select(e => e.GetInt("type")));
				Assert.Equal(new[] { "song-1", null }, read.Select(e => e.GetString("data")));
				Assert.All(read, e => Assert.Equal(timestamp, e.GetDate("timestamp")));
				// The offset is checked separately, because the equality above ignores it.
				Assert.Equal(timestamp.Offset, read[0].GetDate("timestamp").Value.Offset);
			}
			finally
			{
				File.Delete(path);
			}
		}

		[Fact]
		public async Task RequestsSendHeadersAndBodyAndReadJSONResponses()
		{
			// GET requests get a two-item array and a custom header; any other method gets an
			// object.
			using (var server = new TestServer(context =>
			{
				if (context.Request.HttpMethod == "GET")
				{
					context.Response.AddHeader("X-Disk-Space-Limit-Reached", "true");
					return (200, "[{\"id\":1},{\"id\":2}]");
				}
				return (200, "{\"result\":\"ok\"}");
			}))
			{
				var userAgent = new WindowsAppInfo().UserAgent;
				var sent = new JSONObject();
				sent.SetString("Message", "Hello");
				// This overload takes a CancellationTokenSource, given a 10 second timeout here.
				var result = await new HTTPRequest(HTTPMethod.POST, server.URL + "v1/enquiry")
					.WithBasicAuthorization("a", "b")
					.WithHeader("User-Agent", userAgent)
					.WithHeader("X-UDID", "device-1")
					.WithHeader("Content-Language", "en")
					.WithBody(() => new HTTPRequest.Body(sent.ToBytes(), "application/json"))
					.ExecuteAsync<JSONObject>(new CancellationTokenSource(TimeSpan.FromSeconds(10)));

				Assert.Null(result.Error);
				Assert.Equal(200, result.Response.StatusCode);
				Assert.Equal("OK", result.Response.StatusMessage);
				Assert.Equal("ok", result.Body.GetString("result"));
				// The charset comes from TestServer's "application/json; charset=utf-8" content
				// type.
				Assert.Equal("utf-8", result.Response.Charset);
				var request = server.Requests.Single();
				// Basic authorization is "Basic " followed by the Base64 of the user and password
				// joined by a colon.
				Assert.Equal("Basic YTpi", request.Headers["Authorization"]);
				Assert.Equal(userAgent, request.Headers["User-Agent"]);
				Assert.Equal("device-1", request.Headers["X-UDID"]);
				Assert.Equal("application/json", request.Headers["Content-Type"]);
				Assert.Equal("en", request.Headers["Content-Language"]);
				Assert.Equal("Hello", JSONObject.Parse(request.Body, Encoding.UTF8).GetString("Message"));

				// Without a User-Agent of its own a request carries the executor's.
				var list = await new HTTPRequest(HTTPMethod.GET, server.URL + "v1/playlists").ExecuteAsync<JSONArray>();
				Assert.Null(list.Error);
				// Response headers stay readable, so callers can check flags such as
				// X-Disk-Space-Limit-Reached.
				Assert.True(list.Response.Headers.Contains("X-Disk-Space-Limit-Reached"));
				Assert.Equal(new int?[] { 1, 2 }, list.Body.AsObjects().Select(o => o.GetInt("id")));
				Assert.False(string.IsNullOrEmpty(server.Requests.Last().Headers["User-Agent"]));
			}
		}

		[Fact]
		public async Task FailedStatusesBadBodiesAndUnreachableServersBecomeErrors()
		{
			// /missing gets a 404 with a JSON description; any other path gets an HTML page with
			// status 200.
			using (var server = new TestServer(context =>
				context.Request.Url.AbsolutePath == "/missing"
					? (404, "{\"description\":\"No such user\"}")
					: (200, "<html>not json</html>")))
			{
				var missing = await new HTTPRequest(HTTPMethod.GET, server.URL + "missing").ExecuteAsync<JSONObject>();
				Assert.Equal(404, missing.Error.Code);
				// The error message is the status code followed by its reason phrase.
				Assert.Equal("404 Not Found", missing.Error.Message);
				// The error body is still read, for the server's own description.
				Assert.Equal("No such user", missing.Body.GetString("description"));

				// A 200 whose body isn't JSON still gives an Error and a null Body, while the
				// status is kept in Response.
				var notJSON = await new HTTPRequest(HTTPMethod.GET, server.URL + "page").ExecuteAsync<JSONObject>();
				Assert.NotNull(notJSON.Error);
				Assert.Null(notJSON.Body);
				Assert.Equal(200, notJSON.Response.StatusCode);

				// ExecuteRawAsync doesn't parse, so the same page comes back as bytes without an
				// error.
				var raw = await new HTTPRequest(HTTPMethod.GET, server.URL + "page").ExecuteRawAsync();
				Assert.Null(raw.Error);
				Assert.Equal("<html>not json</html>", Encoding.UTF8.GetString(raw.Body));
			}

			// FreePort releases the port it found, so nothing is listening there; the refused
			// connection gives an Error, status 0 and no body.
			var unreachable = await new HTTPRequest(HTTPMethod.GET, $"http://127.0.0.1:{TestServer.FreePort()}/").ExecuteAsync<JSONObject>();
			Assert.NotNull(unreachable.Error);
			Assert.Equal(0, unreachable.Response.StatusCode);
			Assert.Null(unreachable.Body);
		}

		[Fact]
		public async Task CancellingARequestInFlightEndsItsTask()
		{
			// The handler blocks on release so that the request stays in flight; the 10 second
			// bound lets the server thread go on even if Set is never reached.
			var release = new ManualResetEventSlim();
			using (var server = new TestServer(context =>
			{
				release.Wait(TimeSpan.FromSeconds(10));
				return (200, "{}");
			}))
			{
				var cancel = new CancellationTokenSource();
				var task = new HTTPRequest(HTTPMethod.GET, server.URL).ExecuteAsync<JSONObject>(cancel);
				// The server records a request before calling the handler, so a count above 0
				// means the request has arrived and is blocked, and Cancel then hits a request in
				// flight.
				SpinWait.SpinUntil(() => server.Requests.Count > 0, 5000);
				cancel.Cancel();

				// WhenAny returns the request's own task only if it ends within 5 seconds of the
				// cancel, long before the handler is released.
				Assert.Same(task, await Task.WhenAny(task, Task.Delay(5000)));
				// ThrowsAnyAsync also accepts derived types such as TaskCanceledException.
				await Assert.ThrowsAnyAsync<OperationCanceledException>(() => task);
				// Releasing the handler lets it answer and finish before Dispose closes the
				// listener.
				release.Set();
			}
		}

		[Fact]
		public void ListCallbacksAreFoundOnEachBindersOwnType()
		{
			// Both binders return hash code 1, so telling them apart rests on their types, not
			// their hashes.
			IListViewBinder tall = new TallRowsBinder(), plain = new PlainBinder();
			Assert.Equal(70, tall.GetRowHeight(new RowPath(0, 0)));
			// Same hash, other type: no GetRowHeight of its own, so the default height.
			Assert.Equal(49, plain.GetRowHeight(new RowPath(0, 0)));
		}

		/// <summary>
		/// Declares its own GetRowHeight of 70; PlainBinder has none.
		/// </summary>
		class TallRowsBinder : IListViewBinder
		{
			public int GetRowCount(int section) => 0;
			public IListViewRow CreateRow(Type rowType) => null;
			public void BindRow(RowPath rowPath, IListViewRow row) { }
			public int GetRowHeight(RowPath rowPath) => 70;
			public override int GetHashCode() => 1;
		}

		class PlainBinder : IListViewBinder
		{
			public int GetRowCount(int section) => 0;
			public IListViewRow CreateRow(Type rowType) => null;
			public void BindRow(RowPath rowPath, IListViewRow row) { }
			public override int GetHashCode() => 1;
		}

		[Fact]
		public void LogTimesAreUniversalAndSlowGroupsWarn()
		{
			// 09:30 at +02:00 is 07:30 UTC, written with a Z and without fractions of a second.
			Assert.Equal("2024-05-01T07:30:00Z", new DateTimeOffset(2024, 5, 1, 9, 30, 0, TimeSpan.FromHours(2)).ToLogTime());

			var sink = new ListSink();
			var previous = Serilog.Log.Logger;
			// Serilog.Log.Logger is static and shared, hence the finally block that restores it.
			Serilog.Log.Logger = new Serilog.LoggerConfiguration().WriteTo.Sink(sink).CreateLogger();
			try
			{
				// The unique id picks out this test's group messages from anything else logged
				// into the sink.
				var id = Guid.NewGuid().ToString("N");
				using (new Log.Group(id + " unbounded")) { }
				using (new Log.Group(id + " debugTime", debugTime: 0)) { }
				using (new Log.Group(id + " lines", maximumDebugLines: 60000)) { }
				using (new Log.Group(id + " positional", 0)) { }

				var completed = sink.Events.Select(e => e.RenderMessage()).Where(m => m.Contains(id) && m.Contains("Group completed")).ToList();
				Assert.Equal(4, completed.Count);
				// The SLOW flags show that a debugTime of 0 makes even an empty group slow, that a
				// line limit alone doesn't, and that the first positional argument is debugTime.
				Assert.Equal(new[] { false, true, false, true }, completed.Select(m => m.Contains("SLOW")));
			}
			finally
			{
				Serilog.Log.Logger = previous;
			}
		}

		[Fact]
		public void TheCacheEvictsTheLeastRecentlyReadEntry()
		{
			// The cache holds two entries.
			var cache = new LRUCache<string, string>(2);
			cache.Put("cover-a", "A");
			cache.Put("cover-b", "B");
			// Reading cover-a makes it the most recently used entry, so adding cover-c evicts
			// cover-b even though cover-a was put in first; a key that is gone reads as null.
			Assert.Equal("A", cache.Get("cover-a"));

			cache.Put("cover-c", "C");
			Assert.Equal("A", cache.Get("cover-a"));
			Assert.Null(cache.Get("cover-b"));
		}

		class ListSink : ILogEventSink
		{
			public List<LogEvent> Events { get; } = new List<LogEvent>();

			public void Emit(LogEvent logEvent)
			{
				// Emit runs on whichever thread logs, so adding to the list is locked.
				lock (Events)
					Events.Add(logEvent);
			}
		}

		/// <summary>
		/// A tiny HTTP server on 127.0.0.1 that records each request and answers with the handler's
		/// status and body.
		/// </summary>
		class TestServer : IDisposable
		{
			public class Request
			{
				public WebHeaderCollection Headers;
				public byte[] Body;
			}

			readonly HttpListener listener = new HttpListener();

			public string URL { get; }

			public List<Request> Requests { get; } = new List<Request>();

			public TestServer(Func<HttpListenerContext, (int status, string body)> handler)
			{
				// FreePort gives a port that is free at this moment, and the listener takes it for
				// 127.0.0.1.
				URL = $"http://127.0.0.1:{FreePort()}/";
				listener.Prefixes.Add(URL);
				listener.Start();
				// The accept loop runs on the thread pool and serves one request at a time,
				// recording each request before the handler runs.
				Task.Run(async () =>
				{
					while (listener.IsListening)
					{
						HttpListenerContext context;
						// GetContextAsync throws once Dispose closes the listener, and the catch
						// ends the loop.
						try { context = await listener.GetContextAsync(); }
						catch { return; }

						var body = new MemoryStream();
						context.Request.InputStream.CopyTo(body);
						lock (Requests)
							Requests.Add(new Request { Headers = (WebHeaderCollection)context.Request.Headers, Body = body.ToArray() });

						// The handler may also set headers on context.Response before returning,
						// as the GET handler above does.
						var (status, text) = handler(context);
						var bytes = Encoding.UTF8.GetBytes(text);
						context.Response.StatusCode = status;
						context.Response.ContentType = "application/json; charset=utf-8";
						context.Response.OutputStream.Write(bytes, 0, bytes.Length);
						context.Response.Close();
					}
				});
			}

			public static int FreePort()
			{
				// Port 0 lets the operating system choose an unused port, which is read back and
				// then released.
				var probe = new TcpListener(IPAddress.Loopback, 0);
				probe.Start();
				var port = ((IPEndPoint)probe.LocalEndpoint).Port;
				probe.Stop();
				return port;
			}

			public void Dispose()
			{
				// Closing the listener ends the accept loop through the exception it raises there.
				listener.Close();
			}
		}
	}
}
