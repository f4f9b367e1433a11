/*
 * Typed, named settings over the bootstrapper's settings store, each property reading or writing
 * one key. Credentials, the auth token and the device ID use the secure string store. Flags and
 * numbers use the plain store, with defaults when a key is absent. Some getters repair or clamp
 * values: the device ID is created and saved on demand, the cross-fade interval is kept between 1
 * and 10 seconds, and cross-fading reads as off when the signed-in user's client has
 * advertisements.
 */
using System;
using WelbeBex.Xplat;
using static WelbeBex.Xplat.Bootstrapper;

namespace tordaVel
{
    public static class Settings
    { 
        public static bool HasBeenLaunched
        {
            get { return SettingsStore.GetBool(nameof(HasBeenLaunched)) ?? false; }
            set { SettingsStore.SetBool(nameof(HasBeenLaunched), value); }
        }
        
        public static string Username
        {
            get { return SettingsStore.GetSecureString(nameof(Username)); }
            set { SettingsStore.SetSecureString(nameof(Username), value); }
        }
        
        public static string Password
        {
            get { return SettingsStore.GetSecureString(nameof(Password)); }
            set { SettingsStore.SetSecureString(nameof(Password), value); }
        }
        
        public static string AuthToken
        {
            get { return SettingsStore.GetSecureString(nameof(AuthToken)); }
            set { SettingsStore.SetSecureString(nameof(AuthToken), value); }
        }
        
        public static string DeviceID
        {
            get
            {
                // A stored value that is missing, blank or not a GUID is replaced by a new ID from
                // the host and saved, so later reads return the same ID. Example: a stored "abc"
                // fails TryParse and is overwritten.
                string value = (SettingsStore.GetSecureString(nameof(DeviceID)))?.Trim();
                Guid guid;
                if (value != null && !Guid.TryParse(value, out guid))
                    value = null;
                if (string.IsNullOrEmpty(value))
                {
                    value = Host.CreateUniqueDeviceID().ToString();
                    SettingsStore.SetSecureString(nameof(DeviceID), value);
                }
                return value; 
            }
        }
        
        public static bool VolumeLevellingEnabled
        {
            // Falls back to the value under ReplayGainEnabled when this key is unset, and to true
            // when both are unset.
            get { return SettingsStore.GetBool(nameof(VolumeLevellingEnabled)) ?? (SettingsStore.GetBool("ReplayGainEnabled") ?? true); }
            set { SettingsStore.SetBool(nameof(VolumeLevellingEnabled), value); }
        }

        public static bool CrossFadingEnabled
        {
            get
            {
                // With a signed-in user whose client has advertisements, this reads false whatever
                // is stored; the setter still stores the choice.
                if (Models.User.AuthenticatedUser != null && Models.User.AuthenticatedUser.Client.HasAdvertisements)
                    return false;
                return SettingsStore.GetBool(nameof(CrossFadingEnabled)) ?? false;
            }
            set { SettingsStore.SetBool(nameof(CrossFadingEnabled), value); }
        }

        public static TimeSpan CrossFadeInterval
        {
            get
            {
                // An absent value or one under 1 second becomes 5, and one over 10 becomes 10. A
                // stored 0.5 gives 5 s, 12 gives 10 s, and 3 stays 3 s.
                var value = SettingsStore.GetDouble(nameof(CrossFadeInterval)) ?? 0d;
                if (value < 1d)
                    value = 5d;
                if (value > 10d)
                    value = 10d;
                return TimeSpan.FromSeconds(value);
            }
            set
            {
                // Applies the same limits before storing, so TimeSpan.Zero is saved as 5 seconds.
                var timeInterval = value.TotalSeconds;
                if (timeInterval < 1d)
                    timeInterval = 5d;
                if (timeInterval > 10d)
                    timeInterval = 10d;
                SettingsStore.SetDouble(nameof(CrossFadeInterval), timeInterval);
            }
        }

        public static bool RepeatEnabled
        {
            get { return SettingsStore.GetBool(nameof(RepeatEnabled)) ?? false; }
            set { SettingsStore.SetBool(nameof(RepeatEnabled), value); }
        }

        public static bool ShuffleEnabled
        {
            get { return SettingsStore.GetBool(nameof(ShuffleEnabled)) ?? false; }
            set { SettingsStore.SetBool(nameof(ShuffleEnabled), value); }
        }
        
        public static bool LocationServicesPermissionRequested
        {
            get { return SettingsStore.GetBool(nameof(LocationServicesPermissionRequested)) ?? false; }
            set { SettingsStore.SetBool(nameof(LocationServicesPermissionRequested), value); }
        }

        public static Location LastKnownLocation
        {
            get
            {
                // Missing keys read as 0, so with nothing saved this returns latitude 0, longitude
                // 0 and accuracy 0. The fourth constructor argument is always null, and the setter
                // doesn't save it.
                var latitude = SettingsStore.GetDouble("latitude") ?? 0d;
                var longitude = SettingsStore.GetDouble("longitude") ?? 0d;
                var accuracy = SettingsStore.GetDouble("locationAccuracy") ?? 0d;

                return new Location(latitude, longitude, accuracy, null);
            }
            set
            {
                SettingsStore.SetDouble("latitude", value.Latitude);
                SettingsStore.SetDouble("longitude", value.Longitude);
                SettingsStore.SetDouble("locationAccuracy", value.Accuracy);
            }
        }
        
        public static string AudioCompressorSettingsKey
        {
            // The property name and the key differ: this reads and writes
            // AudioCompressionSettingsKey.
            get { return SettingsStore.GetString("AudioCompressionSettingsKey"); }
            set { SettingsStore.SetString("AudioCompressionSettingsKey", value); }
        }
        
        public static string PreferredAudioOutputRouteIdentifier
        {
            // The key is PreferredAudioOutputDeviceIdentifier, not the property's name.
            get { return SettingsStore.GetString("PreferredAudioOutputDeviceIdentifier"); }
            set { SettingsStore.SetString("PreferredAudioOutputDeviceIdentifier", value); }
        }
    }
}
