/*
 * Client settings are parsed once from a JSON object into read-only properties: identity, logo,
 * advertisement frequency, feature switches and volume levelling parameters. Only id and type are
 * required. Every other key falls back to a default or to null when it is absent.
 */
using System;
using WelbeBex.Xplat;

namespace tordaVel.Models
{
	public class Client
	{
		internal Client(JSONObject data)
		{
			// A missing id or type makes Value throw InvalidOperationException, so construction
			// fails.
			int? value = data.GetInt("id");
			ID = value.Value;
			Name = data.GetString("name");
			value = data.GetInt("type");
			Type = (ClientType)value.Value;

			// The logo is the base64 text under logoImage.data. If either level is absent,
			// LogoImage stays null, and malformed base64 throws FormatException.
			var logoImage = data.GetObject("logoImage")?.GetString("data");
			if (logoImage != null)
				LogoImage = Convert.FromBase64String(logoImage);

			value = data.GetInt("adFrequency");
			// A missing frequency becomes 0, which HasAdvertisements reads as no advertisements.
			AdvertisementFrequency = value ?? 0;

			bool? disable = data.GetBool("disableCreatePlaylist");
			// Each disable flag defaults to false when its key is absent.
			DisableCreatePlaylist = disable ?? false;

			disable = data.GetBool("disableImportLibraryPlaylists");
			DisableImportLibraryPlaylists = disable ?? false;

			disable = data.GetBool("disableImportLibrarySongs");
			DisableImportLibrarySongs = disable ?? false;

			disable = data.GetBool("disableBuySong");
			DisableBuySong = disable ?? false;

			disable = data.GetBool("disableFavouritePlaylist");
			DisableFavouritePlaylist = disable ?? false;

			disable = data.GetBool("disableSkippedPlaylist");
			DisableSkippedPlaylist = disable ?? false;

			disable = data.GetBool("disableEditAccount");
			DisableEditAccount = disable ?? false;

			disable = data.GetBool("disableSignOut");
			DisableSignOut = disable ?? false;

			disable = data.GetBool("disableRepeat");
			DisableRepeat = disable ?? false;

			bool allowPrevious;

			// The enable flags also default to false, so location lockout, cellular downloads and
			// volume levelling stay off unless the JSON sets them.
			allowPrevious = data.GetBool("enableLocationLockout") ?? false;
			EnableLocationLockout = allowPrevious;

			allowPrevious = data.GetBool("enableCellularDownloads") ?? false;
			EnableCellularDownloads = allowPrevious;

			allowPrevious = data.GetBool("enableVolumeLevelling") ?? false;
			EnableVolumeLevelling = allowPrevious;

			float volumeValue;

			volumeValue = data.GetFloat("volumeLevellingThreshold") ?? 0f;
			VolumeLevellingThreshold = volumeValue;

			// Unlike the other levelling values, the ratio has a non-zero default of 0.1765.
			// Threshold, attack, release and gain default to 0.
			volumeValue = data.GetFloat("volumeLevellingRatio") ?? 0.1765f;
			VolumeLevellingRatio = volumeValue;

			volumeValue = data.GetFloat("volumeLevellingAttack") ?? 0f;
			VolumeLevellingAttack = volumeValue;

			volumeValue = data.GetFloat("volumeLevellingRelease") ?? 0f;
			VolumeLevellingRelease = volumeValue;

			volumeValue = data.GetFloat("volumeLevellingGain") ?? 0f;
			// The JSON key is volumeLevellingGain, while the property is named
			// VolumeLevellingOutputGain.
			VolumeLevellingOutputGain = volumeValue;

			value = data.GetInt("maximumUserCredentialCacheDays");
			// Defaults to 45 days when the key is absent.
			MaximumUserCredentialCacheDays = value ?? 45;
		}

		public int ID
		{
			get;
			private set;
		}

		public string Name
		{
			get;
			private set;
		}

		public ClientType Type
		{
			get;
			private set;
		}

		/// <summary>
		/// Raw decoded image bytes, or null when the JSON had no logo data.
		/// </summary>
		public byte[] LogoImage
		{
			get;
			private set;
		}

		public int AdvertisementFrequency
		{
			get;
			private set;
		}

		public bool HasAdvertisements
		{
			// Example: a frequency of 3 gives true, while 0, an absent key or a negative value
			// gives false.
			get { return AdvertisementFrequency > 0; }
		}

		public bool DisableCreatePlaylist
		{
			get;
			private set;
		}

		public bool DisableImportLibrarySongs
		{
			get;
			private set;
		}

		public bool DisableImportLibraryPlaylists
		{
			get;
			private set;
		}

		public bool DisableBuySong
		{
			get;
			private set;
		}

		public bool DisableFavouritePlaylist
		{
			get;
			private set;
		}

		public bool DisableSkippedPlaylist
		{
			get;
			private set;
		}

		public bool DisableEditAccount
		{
			get;
			private set;
		}

		public bool DisableSignOut
		{
			get;
			private set;
		}

		public bool DisableRepeat
		{
			get;
			private set;
		}

		public bool EnableLocationLockout
		{
			get;
			private set;
		}

		public bool EnableCellularDownloads
		{
			get;
			private set;
		}

		public bool EnableVolumeLevelling
		{
			get;
			private set;
		}

		/// <summary>
		/// Target level in decibels
		/// </summary>
		public float VolumeLevellingThreshold
		{
			get;
			private set;
		}

		/// <summary>
		/// Power ratio applied to audio exceeding the target level in decibels
		/// </summary>
		public float VolumeLevellingRatio
		{
			get;
			private set;
		}

		/// <summary>
		/// Speed at which levelling is applied in milliseconds
		/// </summary>
		public float VolumeLevellingAttack
		{
			get;
			private set;
		}

		/// <summary>
		/// Speed at which levelling is removed in milliseconds
		/// </summary>
		public float VolumeLevellingRelease
		{
			get;
			private set;
		}

		/// <summary>
		/// Volume in decibels applied to the final output
		/// </summary>
		public float VolumeLevellingOutputGain
		{
			get;
			private set;
		}

		public int MaximumUserCredentialCacheDays
		{
			get;
			private set;
		}
	}
}
