/*
 * Value type for a geographic fix, with an implicit conversion from the platform's GeoPosition
 * that yields null when no position is present.
 */
using System;
using System.Device.Location;

namespace tordaVel
{
	public struct Location
	{
		public Location(double latitude, double longitude)
		{
			this.Latitude = latitude;
			this.Longitude = longitude;
			this.Accuracy = 0;
			this.Timestamp = null;
		}

		public Location(double latitude, double longitude, double accuracy, DateTimeOffset? timestamp)
		{
			this.Latitude = latitude;
			this.Longitude = longitude;
			this.Accuracy = accuracy;
			this.Timestamp = timestamp;
		}

		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public double Accuracy { get; set; }
		public DateTimeOffset? Timestamp { get; set; }

		/// <summary>
		/// A fix at exactly 0,0 counts as empty; APIRequest then sends no location headers and
		/// UpdateLocationHeader keeps the stored value.
		/// </summary>
		public bool IsEmpty => this.Latitude == 0 && this.Longitude == 0;

		public override string ToString() => $"{this.Latitude}, {this.Longitude} (± {this.Accuracy.ToString("n0")}m, timestamp {this.Timestamp?.ToLogTime() ?? "unknown"})";

		public static implicit operator Location?(GeoPosition<GeoCoordinate> nativeLocation)
		{
			if (nativeLocation?.Location == null)
				return null;

			// Timestamp stays null; accuracy is the coordinate's horizontal accuracy in metres.
			return new Location()
			{
				Latitude = nativeLocation.Location.Latitude,
				Longitude = nativeLocation.Location.Longitude,
				Accuracy = nativeLocation.Location.HorizontalAccuracy
			};
		}
	}
}
