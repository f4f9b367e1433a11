using System;
using System.IO;
using System.Threading;
using tordaVel.Hosts;
using WelbeBex.Xplat;
using Xunit;

// The program keeps its state in statics (settings store, Serilog's logger, the API base
// addresses), so test classes run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace tordaVel.Tests
{
	/// <summary>
	/// Starts the stand-in API server (stubs/ApiServer) in this process on the loopback port that
	/// the test project's App.config gives BuildConfig.APIBaseURL and APIV2BaseURL, serving a
	/// fresh copy of its sample data (DataFolder: tests may change it, e.g. versions.json), and
	/// bootstraps the program (settings store, host and app info) with the sample user signed in.
	/// Use it with [Collection(ApiServerCollection.Name)] and a constructor taking ApiServerFixture;
	/// what clients send is in Server's collections.
	/// </summary>
	public sealed class ApiServerFixture : IDisposable
	{
		public const string Username = "dana@corner-cafe.example";
		public const string Password = "harbour-42";

		public ApiServer.Server Server { get; }

		public string DataFolder { get; }

		public ApiServerFixture()
		{
			DataFolder = Path.Combine(Path.GetTempPath(), "tordaVel-api-" + Guid.NewGuid().ToString("N"));
			Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ApiServerData"), DataFolder);

			// The port is fixed by App.config; another test run on this machine may hold it for a while.
			var port = new Uri(BuildConfig.APIBaseURL).Port;
			for (var attempt = 1; ; attempt++)
			{
				var server = new ApiServer.Server(DataFolder);
				try
				{
					server.Start(port);
					Server = server;
					break;
				}
				catch (Exception) when (attempt < 180)
				{
					server.Dispose();
					Thread.Sleep(1000);
				}
			}

			Bootstrapper.Init(new Bootstrapper.Configuration { HostInfo = new WindowsHost() });
			Settings.Username = Username;
			Settings.Password = Password;
		}

		public void Dispose()
		{
			Server.Dispose();
			Directory.Delete(DataFolder, true);
		}

		static void Copy(string from, string to)
		{
			Directory.CreateDirectory(to);
			foreach (var file in Directory.GetFiles(from))
				File.Copy(file, Path.Combine(to, Path.GetFileName(file)));
			foreach (var folder in Directory.GetDirectories(from))
				Copy(folder, Path.Combine(to, Path.GetFileName(folder)));
		}
	}

	[CollectionDefinition(Name)]
	public class ApiServerCollection : ICollectionFixture<ApiServerFixture>
	{
		public const string Name = "API server";
	}
}
