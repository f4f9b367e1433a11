/*
 * Wraps Serilog with static level helpers and Group, a disposable scope that tags its messages
 * with a numbered label and timings. Each group message shows the time since the previous one in
 * that group. Disposal logs the total time, as a warning once it reaches the expected maximum.
 * SetUp installs the configured logger and TearDown flushes it.
 */
using System;
using Serilog;
using Serilog.Events;
using WelbeBex.Xplat;

namespace tordaVel
{
	public static class Log
	{
		public class Group : IDisposable
		{
			/// <summary>
			/// Shared by all groups, so each label carries a six-digit sequence number, for example
			/// "[GROUP 000042 Name]".
			/// </summary>
			static int groupCounter = 0;

			string group;
			DateTimeOffset startTime;
			DateTimeOffset lastLog;
			int maximumExpectedDuration;

			/// <summary>
			/// debugTime and maximumDebugLines are other names for maximumExpectedDuration (in ms);
			/// a group given none of them is never logged as slow.
			/// </summary>
			public Group(string identifier, int maximumExpectedDuration = int.MaxValue, int? debugTime = null, int? maximumDebugLines = null)
			{
				this.group = $"[GROUP {++groupCounter:D6} {identifier}]";
				this.startTime = this.lastLog = DateTimeOffset.Now;
				this.maximumExpectedDuration = debugTime ?? maximumDebugLines ?? maximumExpectedDuration;

				Serilog.Log.Information($"{this.group} Group started.");
			}

			public void Verbose(object message, Exception exception = null) => DoLog(LogEventLevel.Verbose, message, exception);
			public void Debug(object message, Exception exception = null) => DoLog(LogEventLevel.Debug, message, exception);
			public void Info(object message, Exception exception = null) => DoLog(LogEventLevel.Information, message, exception);
			public void Warning(object message, Exception exception = null) => DoLog(LogEventLevel.Warning, message, exception);
			public void Error(object message, Exception exception = null) => DoLog(LogEventLevel.Error, message, exception);

			/// <summary>
			/// Elapsed time is measured from the previous message, or from the group's start, and
			/// rounded up, so 0.3 ms shows as 1 ms; a null message prints "No message".
			/// </summary>
			private void DoLog(LogEventLevel level, object message, Exception exception)
			{
				var now = DateTimeOffset.Now;
				var elapsedTimeInMilliseconds = (now - this.lastLog).TotalMilliseconds;
				this.lastLog = now;

				var compoundMessage = $"{this.group} {message ?? "No message"} (Elapsed: {Math.Ceiling(elapsedTimeInMilliseconds)} ms)";

				switch (level)
				{
					case LogEventLevel.Verbose:
						Serilog.Log.Verbose(exception, compoundMessage);
						break;

					case LogEventLevel.Debug:
						Serilog.Log.Debug(exception, compoundMessage);
						break;
					case LogEventLevel.Information:
						Serilog.Log.Information(exception, compoundMessage);
						break;

					case LogEventLevel.Warning:
						Serilog.Log.Warning(exception, compoundMessage);
						break;

					case LogEventLevel.Error:
						Serilog.Log.Error(exception, compoundMessage);
						break;

					case LogEventLevel.Fatal:
						Serilog.Log.Fatal(exception, compoundMessage);
						break;
				}
			}

			public void Dispose()
			{
				var elapsedTimeInMilliseconds = (DateTimeOffset.Now - this.startTime).TotalMilliseconds;
				string compoundMessage = $"{this.group} Group completed. (Total elapsed: {Math.Ceiling(elapsedTimeInMilliseconds)} ms)";
				// For example, a group built with 250 that lasts 300 ms is logged as a warning
				// ending "SLOW! Expected <250 ms"; exactly 250 ms also warns.
				if (elapsedTimeInMilliseconds < this.maximumExpectedDuration)
					Serilog.Log.Information(compoundMessage);
				else
					Serilog.Log.Warning($"{compoundMessage} SLOW! Expected <{this.maximumExpectedDuration} ms");
			}
		}


		public static void SetUp()
		{
			// The logger itself passes every level, but the remote sink below receives only
			// Information and above.
			var config = new LoggerConfiguration().MinimumLevel.Verbose();

			var apiKey = "YOUR_LOGDNA_API_KEY";
			var sourceName = "tordaVel";
			var tags = "Player";
			var minumumLevel = Serilog.Events.LogEventLevel.Information;

			// Every event gets host and app details plus the device ID under "udid".
			config
				.WriteTo.LogDNA(apiKey, sourceName, tags, minumumLevel)
				.Enrich.WithHostInfo()
				.Enrich.WithAppInfo()
				.Enrich.WithProperty("udid", Settings.DeviceID);

			Serilog.Log.Logger = config.CreateLogger();
		}

		public static void TearDown()
		{
			// Errors while flushing at shutdown are ignored.
			try
			{
				Serilog.Log.CloseAndFlush();
			}
			catch
			{
			}
		}

		/// <summary>
		/// Unlike Group, these add no label or timing to the message.
		/// </summary>
		public static void Verbose(object message, Exception exception = null) => Serilog.Log.Verbose(exception, message?.ToString());
		public static void Debug(object message, Exception exception = null) => Serilog.Log.Debug(exception, message?.ToString());
		public static void Info(object message, Exception exception = null) => Serilog.Log.Information(exception, message?.ToString());
		public static void Warning(object message, Exception exception = null) => Serilog.Log.Warning(exception, message?.ToString());
		public static void Error(object message, Exception exception = null) => Serilog.Log.Error(exception, message?.ToString());

		public static string ToLogTime(this DateTime dateTime) => dateTime.ToUniversalTime().ToString("s") + "Z"; // don't use o. truncate MS because we don't care about that level or precision
		/// <summary>
		/// Converts to UTC first, so the offset is dropped and the text always ends in "Z" with
		/// whole seconds.
		/// </summary>
		public static string ToLogTime(this DateTimeOffset dateTimeOffset) => ToLogTime(dateTimeOffset.UtcDateTime);
	}
}
