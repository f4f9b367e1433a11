// Stands in for the streaming service's HTTP API: starts the stand-in server from the command line.
using System;
using System.IO;

namespace ApiServer
{
	static class Program
	{
		/// <summary>
		/// ApiServer.exe [port] [data folder]: port 8080 and the ApiServerData folder beside the
		/// program unless given. Runs until Enter is pressed.
		/// </summary>
		static void Main(string[] args)
		{
			var port = args.Length > 0 ? int.Parse(args[0]) : 8080;
			var dataFolder = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ApiServerData");

			using (var server = new Server(dataFolder))
			{
				server.Start(port);
				Console.WriteLine($"Serving http://127.0.0.1:{port}/ from {Path.GetFullPath(dataFolder)}. Press Enter to stop.");
				Console.ReadLine();
			}
		}
	}
}
