using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace WelbeBex.Xplat
{
	/// <summary>
	/// JSON object wrapper. Typed getters return null when the key is absent or its value is null.
	/// </summary>
	public class JSONObject
	{
		private readonly JObject json;


		public JSONObject() : this(new JObject()) { }

		internal JSONObject(JObject json)
		{
			this.json = json;
		}

		/// <summary>
		/// Parses a JSON object from bytes in the given encoding; anything but an object throws.
		/// </summary>
		public static JSONObject Parse(byte[] data, Encoding encoding)
		{
			return new JSONObject((JObject)JSONReader.Read(data, encoding));
		}

		public string GetString(string key) => (string)json[key];

		public int? GetInt(string key) => (int?)json[key];

		public long? GetLong(string key) => (long?)json[key];

		public float? GetFloat(string key) => (float?)json[key];

		public double? GetDouble(string key) => (double?)json[key];

		public bool? GetBool(string key) => (bool?)json[key];

		/// <summary>
		/// Dates are ISO 8601 strings (JSONDateFormat.ISO8601DateTime); one without an offset is
		/// read as UTC.
		/// </summary>
		public DateTimeOffset? GetDate(string key)
		{
			var value = GetString(key);
			if (value == null)
			{
				return null;
			}

			return DateTimeOffset.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal);
		}

		/// <summary>
		/// The returned object shares this one's data. A value that is not an object reads as null.
		/// </summary>
		public JSONObject GetObject(string key)
		{
			var value = json[key] as JObject;
			return value != null ? new JSONObject(value) : null;
		}

		/// <summary>
		/// The returned array shares this one's data. A value that is not an array reads as null.
		/// </summary>
		public JSONArray GetArray(string key)
		{
			var value = json[key] as JArray;
			return value != null ? new JSONArray(value) : null;
		}

		/// <summary>
		/// An absent key gives an empty array.
		/// </summary>
		public string[] GetArrayOfStrings(string key)
		{
			return (json[key] as JArray)?.Select(item => (string)item).ToArray() ?? new string[0];
		}

		public void SetString(string key, string value)
		{
			json[key] = value;
		}

		public void SetInt(string key, int value)
		{
			json[key] = value;
		}

		/// <summary>
		/// Written as an ISO 8601 round-trip string with its offset, e.g. "2024-05-01T09:30:00.0000000+00:00".
		/// </summary>
		public void SetDate(string key, DateTimeOffset value)
		{
			json[key] = value.ToString("o", CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// Compact UTF-8 JSON without a byte order mark.
		/// </summary>
		public byte[] ToBytes() => JSONReader.ToBytes(json);

		internal JObject Native => json;
	}

	/// <summary>
	/// JSON array wrapper
	/// </summary>
	public class JSONArray
	{
		private readonly JArray json;


		public JSONArray() : this(new JArray()) { }

		internal JSONArray(JArray json)
		{
			this.json = json;
		}

		/// <summary>
		/// Parses a JSON array from bytes in the given encoding; anything but an array throws.
		/// </summary>
		public static JSONArray Parse(byte[] data, Encoding encoding)
		{
			return new JSONArray((JArray)JSONReader.Read(data, encoding));
		}

		/// <summary>
		/// Reads a UTF-8 JSON array file, as written by WriteToFile.
		/// </summary>
		public static JSONArray ReadFromFile(string path)
		{
			return Parse(File.ReadAllBytes(path), Encoding.UTF8);
		}

		public void WriteToFile(string path)
		{
			File.WriteAllBytes(path, ToBytes());
		}

		/// <summary>
		/// The items as objects; an item that is not an object throws when it is reached.
		/// </summary>
		public IEnumerable<JSONObject> AsObjects()
		{
			return json.Select(item => new JSONObject((JObject)item));
		}

		public void AddObject(JSONObject value)
		{
			json.Add(value.Native);
		}

		public byte[] ToBytes() => JSONReader.ToBytes(json);
	}

	/// <summary>
	/// Shared reading and writing for JSONObject and JSONArray.
	/// </summary>
	static class JSONReader
	{
		/// <summary>
		/// Date-like strings stay strings, so GetString returns them exactly as sent.
		/// </summary>
		public static JToken Read(byte[] data, Encoding encoding)
		{
			using (var reader = new JsonTextReader(new StringReader(encoding.GetString(data))) { DateParseHandling = DateParseHandling.None })
			{
				return JToken.ReadFrom(reader);
			}
		}

		public static byte[] ToBytes(JToken json)
		{
			return new UTF8Encoding(false).GetBytes(json.ToString(Formatting.None));
		}
	}
}
