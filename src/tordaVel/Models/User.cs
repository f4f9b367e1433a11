using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using WelbeBex.Xplat;
using static WelbeBex.Xplat.Bootstrapper;

namespace tordaVel.Models
{
	/// <summary>
	/// The user, from the JSON of /v1/users/me. A remembered user is kept in the settings store,
	/// so that sign-in can fall back on it offline after a restart.
	/// </summary>
	public class User
	{
		private const string CachedUserKey = "CachedUser";
		private const string PasswordHashKey = "passwordHash";

		/// <summary>
		/// The JSON the user was built from; it is what the settings store keeps.
		/// </summary>
		private readonly JSONObject data;

		private User(JSONObject data)
		{
			this.data = data;
			ID = data.GetInt("id").Value;
			Username = data.GetString("username");
			FullName = data.GetString("fullName");
			EmailAddress = data.GetString("email");
			Phone = data.GetString("phone");
			Client = new Client(data.GetObject("client"));

			var license = data.GetObject("license");
			if (license != null)
				License = new License(license);

			var subscription = data.GetObject("subscription");
			if (subscription != null)
				Subscription = new Subscription(subscription);

			var presets = data.GetArray("audioCompressorSettings");
			AudioCompressorSettings = presets != null ? presets.AsObjects().Select(json => new AudioCompressorSettings(json)).ToArray() : new AudioCompressorSettings[0];

			// Only a remembered user carries the time of its last sign-in through the API.
			LastSuccessfulLogin = data.GetDate("lastSuccessfulLogin");
		}

		/// <summary>
		/// Null when the API answers with no user; API and connection failures throw FriendlyError.
		/// The password the API accepted is kept as a salted hash, for an offline sign-in to check.
		/// </summary>
		public static async Task<User> Authenticate(string username, string password)
		{
			var json = await HTTPClient.AuthenticateUser(username, password);
			if (json == null)
				return null;

			var salt = new byte[16];
			using (var random = RandomNumberGenerator.Create())
				random.GetBytes(salt);
			json.SetString(PasswordHashKey, Convert.ToBase64String(salt) + ":" + HashPassword(password, salt));
			return new User(json);
		}

		/// <summary>
		/// Whether the password is the one the API last accepted for this user; a user without a
		/// kept hash matches none.
		/// </summary>
		public bool IsPassword(string password)
		{
			var parts = data.GetString(PasswordHashKey)?.Split(':');
			return parts != null && parts.Length == 2 && parts[1] == HashPassword(password, Convert.FromBase64String(parts[0]));
		}

		private static string HashPassword(string password, byte[] salt)
		{
			using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt, 10000))
				return Convert.ToBase64String(pbkdf2.GetBytes(32));
		}

		public static User AuthenticatedUser
		{
			get;
			private set;
		}

		/// <summary>
		/// The last user remembered by SetAuthenticatedUser, read from the settings store.
		/// </summary>
		public static User CachedUser
		{
			get
			{
				var json = SettingsStore.GetSecureString(CachedUserKey);
				if (json == null)
					return null;
				return new User(JSONObject.Parse(Encoding.UTF8.GetBytes(json), Encoding.UTF8));
			}
		}

		/// <summary>
		/// Remembering stamps the user's last successful sign-in and keeps it as the cached user.
		/// Setting no user without remembering forgets the stored credentials, so that nothing is
		/// left to sign back in with; the cached user stays, to tell whose library is on disk.
		/// </summary>
		public static void SetAuthenticatedUser(User user, bool remember)
		{
			AuthenticatedUser = user;

			if (user != null && remember)
			{
				user.LastSuccessfulLogin = DateTimeOffset.Now;
				user.data.SetDate("lastSuccessfulLogin", user.LastSuccessfulLogin.Value);
				SettingsStore.SetSecureString(CachedUserKey, Encoding.UTF8.GetString(user.data.ToBytes()));
			}
			else if (user == null && !remember)
			{
				Settings.Username = null;
				Settings.Password = null;
			}
		}

		public int ID
		{
			get;
			private set;
		}

		public string Username
		{
			get;
			private set;
		}

		public string FullName
		{
			get;
			private set;
		}

		public string EmailAddress
		{
			get;
			private set;
		}

		public string Phone
		{
			get;
			private set;
		}

		public Client Client
		{
			get;
			private set;
		}

		/// <summary>
		/// Null when the JSON has no licence.
		/// </summary>
		public License License
		{
			get;
			private set;
		}

		/// <summary>
		/// Null when the JSON has no subscription.
		/// </summary>
		public Subscription Subscription
		{
			get;
			private set;
		}

		public AudioCompressorSettings[] AudioCompressorSettings
		{
			get;
			private set;
		}

		public DateTimeOffset? LastSuccessfulLogin
		{
			get;
			private set;
		}

		public override string ToString()
		{
			return "[" + GetType().Name + ": " + ID + ", '" + Username + "']";
		}
	}
}
