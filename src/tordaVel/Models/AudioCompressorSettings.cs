using tordaVel.Audio;
using WelbeBex.Xplat;

namespace tordaVel.Models
{
	/// <summary>
	/// A volume-levelling preset. The five values are app values from 0 to 1, which
	/// CompressorSettingConverter maps onto the player's native ranges.
	/// </summary>
	public class AudioCompressorSettings
	{
		internal AudioCompressorSettings(JSONObject data)
		{
			Key = data.GetString("key");
			AppSettingsLabel = data.GetString("appSettingsLabel");
			AppSettingsDescription = data.GetString("appSettingsDescription");
			Threshold = data.GetFloat("threshold") ?? 0f;
			Ratio = data.GetFloat("ratio") ?? 0f;
			Attack = data.GetFloat("attack") ?? 0f;
			Release = data.GetFloat("release") ?? 0f;
			OutputGain = data.GetFloat("outputGain") ?? 0f;
		}

		private AudioCompressorSettings()
		{
		}

		/// <summary>
		/// The player's own defaults (threshold -20 dB, ratio 3, attack 10 ms, release 200 ms, no
		/// output gain) as app values within its native ranges.
		/// </summary>
		public static readonly AudioCompressorSettings PlayerDefault = new AudioCompressorSettings
		{
			Key = "PlayerDefault",
			AppSettingsLabel = Strings.AudioCompressorSettingsPlayerDefaultLabel,
			AppSettingsDescription = Strings.AudioCompressorSettingsPlayerDefaultDescription,
			Threshold = CompressorSettingConverter.NativeToApp(-20f, (0f, -60f)),
			Ratio = CompressorSettingConverter.NativeToApp(3f, (1f, 100f)),
			Attack = CompressorSettingConverter.NativeToApp(0.01f, (0.00001f, 0.5f)),
			Release = CompressorSettingConverter.NativeToApp(0.2f, (0.05f, 3f)),
			OutputGain = CompressorSettingConverter.NativeToApp(0f, (-60f, 60f))
		};

		/// <summary>
		/// The signed-in user's preset whose key is stored in the settings, else PlayerDefault.
		/// </summary>
		public static AudioCompressorSettings Current
		{
			get
			{
				var key = Settings.AudioCompressorSettingsKey;
				foreach (var preset in User.AuthenticatedUser.AudioCompressorSettings)
				{
					if (preset.Key == key)
						return preset;
				}
				return PlayerDefault;
			}
		}

		public string Key
		{
			get;
			private set;
		}

		public string AppSettingsLabel
		{
			get;
			private set;
		}

		public string AppSettingsDescription
		{
			get;
			private set;
		}

		public float Threshold
		{
			get;
			private set;
		}

		public float Ratio
		{
			get;
			private set;
		}

		public float Attack
		{
			get;
			private set;
		}

		public float Release
		{
			get;
			private set;
		}

		public float OutputGain
		{
			get;
			private set;
		}
	}
}
