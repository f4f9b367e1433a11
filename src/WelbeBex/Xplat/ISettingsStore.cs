/*
 * Key-value settings contract with typed get and set pairs over string keys. Value types are
 * nullable, reads take an optional default and most writes take a synchronously flag that defaults
 * to false. Secure strings have their own getter, setter, remover and clearer, apart from Remove
 * and Clear.
 */
namespace WelbeBex.Xplat
{
    public interface ISettingsStore
    {
        string GetString(string key, string defaultValue = null);
        /// <summary>
        /// Passing true for synchronously asks for the write to complete before the call returns;
        /// the default false leaves the timing of the write to the implementation.
        /// </summary>
        void SetString(string key, string value, bool synchronously = false);

        string GetSecureString(string key, string defaultValue = null);
        /// <summary>
        /// Unlike every other setter, SetSecureString takes no synchronously flag.
        /// </summary>
        void SetSecureString(string key, string value);

        bool? GetBool(string key, bool? defaultValue = null);
        void SetBool(string key, bool? value, bool synchronously = false);

        int? GetInt(string key, int? defaultValue = null);
        void SetInt(string key, int? value, bool synchronously = false);

        long? GetLong(string key, long? defaultValue = null);
        void SetLong(string key, long? value, bool synchronously = false);

        float? GetFloat(string key, float? defaultValue = null);
        void SetFloat(string key, float? value, bool synchronously = false);

        double? GetDouble(string key, double? defaultValue = null);
        void SetDouble(string key, double? value, bool synchronously = false);

        string[] GetStringArray(string key, string[] defaultValue = null);
        void SetStringArray(string key, string[] value, bool synchronously = false);

        bool Contains(string key);
        void Remove(string key, bool synchronously = false);
        /// <summary>
        /// Secure strings are removed through RemoveSecureString and cleared through
        /// ClearSecureStrings, not through Remove and Clear.
        /// </summary>
        void RemoveSecureString(string key);

        void Clear(bool synchronously = false);
        void ClearSecureStrings();
    }
}
