/*
 * Alert modes and the alert completion delegate, a JSON date-format enum and named capture-group
 * numbers for an ISO 8601 pattern.
 */
namespace WelbeBex.Xplat.UI
{
    using System;

    using WelbeBex.Xplat;

    public enum AlertViewMode { Alert, Progress, Success, Failure }

    /// <summary>
    /// AlertView passes the pressed button's index in its title list, or -1 when the alert closes
    /// any other way.
    /// </summary>
    public delegate void AlertViewCompletionHandler(int button);
}

namespace WelbeBex.Xplat
{
    public enum JSONDateFormat { UnixEpochSeconds, UnixEpochMilliseconds, ISO8601DateTime, MicrosoftWCF }

    /// <summary>
    /// Each value is a capture-group number in an ISO 8601 pattern, and the gaps belong to groups
    /// that have no name here.
    /// </summary>
    internal enum ISO8601DateValueCaptureGroup : int
    {
        Year = 1,
        Month = 5,
        Day = 7,
        WeekOfYear = 8,
        DayOfYear = 10,
        Hour = 15,
        Minute = 16,
        TimeSeparator = 17,
        Second = 19,
        Offset = 21,
        OffsetSign = 22,
        OffsetHours = 23,
        OffsetMinutes = 24
    }
}
