/*
 * Forwards log calls at six levels to Serilog's static logger, turning each message object into
 * its ToString text and passing the optional exception along.
 */
using System;
using System.Management;
using System.Windows.Forms;

namespace WelbeBex.Xplat
{
	static class Log
	{
		public static void Verbose(object message, Exception exception = null)
		{
			// A null message reaches Serilog as a null template, not an empty string.
			Serilog.Log.Verbose(exception, message?.ToString());

		}

		public static void Debug(object message, Exception exception = null)
		{
			Serilog.Log.Debug(exception, message?.ToString());
		}

		public static void Info(object message, Exception exception = null)
		{
			Serilog.Log.Information(exception, message?.ToString());
		}

		public static void Warning(object message, Exception exception = null)
		{
			Serilog.Log.Warning(exception, message?.ToString());
		}

		public static void Error(object message, Exception exception = null)
		{
			Serilog.Log.Error(exception, message?.ToString());
		}

		/// <summary>
		/// Unlike the other levels, the exception has no default here, so every caller must pass
		/// one, even if only null.
		/// </summary>
		public static void Fatal(object message, Exception exception)
		{
			Serilog.Log.Fatal(exception, message?.ToString());
		}
	}
}
