/*
 * Exception with an optional detail and numeric code; a null message becomes "Unknown error".
 */
using System;

namespace tordaVel
{
	public class FriendlyError : Exception
	{
		public string Detail { get; private set; }
		public int Code { get; private set; }

		public FriendlyError(string message, string detail = null, int code = 0)
			: base(message ?? "Unknown error")
		{
			this.Detail = detail;
			this.Code = code;
		}
	}
}
