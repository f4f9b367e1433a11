/*
 * Holds application-wide settings: the app name, web addresses, feature switches for crash
 * reporting, analytics and logging, and their identifiers. Most are constants. APIBaseURL,
 * APIV2BaseURL and LocationServicesWait are static readonly fields, set when the class is first
 * initialized. Because const values are copied into calling code at compile time, changing one
 * means rebuilding every assembly that uses it.
 */
using System;
using System.Configuration;


namespace tordaVel {

	public static class BuildConfig {

		public const string AppName = "tordaVel";
		public const string AppStoreURL = "http://musicstream.example/download/tordavel";
		public const string WebsiteURL = "http://musicstream.example";
		public const string SignUpURL = "http://musicstream.example/get?fromApp=tordaVel";
		public const string ReportIssueURL = "http://musicstream.example/report-issue";

		public const int PhoneFormFactorBreakpoint = 960;

		public const string AppID = "tordaVel";
		public const string HockeyAppID = "YOUR_HOCKEYAPP_ID";

		/// <summary>
		/// Of these three build-kind flags, only the release one is set here.
		/// </summary>
		public const bool DEBUG = false;
		public const bool PREVIEW = false;
		public const bool RELEASE = true;

		public const string AppDisplayName = "tordaVel";

		public const bool DebugModeEnabled = false;
		public const bool LogDNALoggingEnabled = true;
		public const string LogDNALoggingIngestionKey = "YOUR_LOGDNA_INGESTION_KEY";


		/// <summary>
		/// The API base addresses; the appSettings of the same names in tordaVel.exe.config override them.
		/// </summary>
		public static readonly string APIBaseURL = ConfigurationManager.AppSettings[nameof(APIBaseURL)] ?? "https://api.musicstream.example/sp";
		/// <summary>
		/// A missing appSetting reads as null, so ?? falls back to the built-in address. Both
		/// values are read only once, during type initialization, so later config edits need a
		/// restart.
		/// </summary>
		public static readonly string APIV2BaseURL = ConfigurationManager.AppSettings[nameof(APIV2BaseURL)] ?? "https://v2.api.musicstream.example";

		public const bool RemoveUnauthorisedAudioFiles = true;

		public const bool PlaybackTrackingEnabled = true;
		
		/// <summary>
		/// Allows playback to run out of process on Windows.  This is currently always enabled, it is here as a guard
		/// </summary>
		public const bool UseOutOfProcessPlaybackService = true;

		public const bool HockeyUpdatesEnabled = false;
		public const bool HockeyCrashesEnabled = true;

		public const bool GoogleAnalyticsEnabled = true;
		public const string GoogleAnalyticsPropertyID = "YOUR_GOOGLE_ANALYTICS_PROPERTY_ID";

		public const bool GoogleConversionTrackingEnabled = true;
		public const string GoogleConversionTrackingID = "YOUR_CONVERSION_TRACKING_ID";
		public const string GoogleConversionTrackingLabel = "YOUR_CONVERSION_TRACKING_LABEL";

		
		/// <summary>
		/// TimeSpan cannot be a const, so this five-second wait is a static readonly field instead.
		/// </summary>
		public static readonly TimeSpan LocationServicesWait = TimeSpan.FromSeconds( 5 );
			
	}
}
