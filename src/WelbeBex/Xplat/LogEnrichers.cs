using Serilog;
using Serilog.Configuration;
using Serilog.Core;
using Serilog.Events;

namespace WelbeBex.Xplat
{
	/// <summary>
	/// Serilog enrichers that add the Bootstrapper's host and app details to every log event.
	/// Kept in this namespace: a WelbeBex.Xplat.Serilog namespace would hide Serilog.Log from the
	/// framework's own code.
	/// </summary>
	public static class LogEnrichers
	{
		/// <summary>
		/// Adds "os", "osVersion" and "device".
		/// </summary>
		public static LoggerConfiguration WithHostInfo(this LoggerEnrichmentConfiguration enrich)
		{
			return enrich.With(new HostInfoEnricher());
		}

		/// <summary>
		/// Adds "app" and "appVersion".
		/// </summary>
		public static LoggerConfiguration WithAppInfo(this LoggerEnrichmentConfiguration enrich)
		{
			return enrich.With(new AppInfoEnricher());
		}

		/// <summary>
		/// The host details are read once, on the first event, since they don't change while the
		/// app runs.
		/// </summary>
		class HostInfoEnricher : ILogEventEnricher
		{
			LogEventProperty[] properties;

			public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
			{
				var hostInfo = Bootstrapper.HostInfo;
				properties = properties ?? new[]
				{
					propertyFactory.CreateProperty("os", hostInfo.OperatingSystem.Description()),
					propertyFactory.CreateProperty("osVersion", hostInfo.OperatingSystemVersion),
					propertyFactory.CreateProperty("device", hostInfo.DeviceDescription)
				};

				foreach (var property in properties)
					logEvent.AddPropertyIfAbsent(property);
			}
		}

		class AppInfoEnricher : ILogEventEnricher
		{
			LogEventProperty[] properties;

			public void Enrich(LogEvent logEvent, ILogEventPropertyFactory propertyFactory)
			{
				var appInfo = Bootstrapper.AppInfo;
				properties = properties ?? new[]
				{
					propertyFactory.CreateProperty("app", appInfo.Name),
					propertyFactory.CreateProperty("appVersion", $"{appInfo.DisplayVersion()} ({appInfo.DisplayRevision()})")
				};

				foreach (var property in properties)
					logEvent.AddPropertyIfAbsent(property);
			}
		}
	}
}
