/*
 * Turns a date string into Unix milliseconds, parsing with invariant culture so the machine's
 * locale doesn't change the result.
 */
using System;
using System.Globalization;

namespace CALBETRA.Managers;

internal partial class CALBETRAPaymentManager
{
    private const string LOGTAG = nameof(CALBETRAPaymentManager);

    private static long GetTimeStamp(string date)
    {
        // A trailing Z gives UTC, while strings with no offset or Z are read as local time.
        return new DateTimeOffset(DateTime.Parse(date, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind)).ToUnixTimeMilliseconds();
    }
}
