/*
 * Converts DateTime values to and from the time forms RTSP uses: seconds-plus-fraction NTP
 * timestamps counted from 1900 UTC, compact clock strings and NPT offsets. An NPT value is kept as
 * a DateTime whose distance from DateTime.MinValue is the offset, so ToNptString and
 * ToDateTimeFromNpt invert each other through that shared base.
 */
using System;
using System.Globalization;
using System.Linq;
using Ixdalin.Dralevo.Rtsp.Common.Base;
using Ixdalin.Dralevo.Rtsp.Common.Exceptions;

namespace Ixdalin.Dralevo.Rtsp.Common.Extensions
{
    public static class DateTimeExtensions
    {        
        private static readonly DateTime NtpEpoch = new (1900, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        private static readonly string[] ClockFormats = { "yyyyMMddTHHmmss.fffZ", "yyyyMMddTHHmmssZ" };
        
        /// <summary>
        /// Converts a DateTime to an NTP timestamp.
        /// </summary>
        /// <param name="dateTime">The DateTime to convert.</param>
        /// <returns>The NTP timestamp.</returns>
        public static NtpTime ToNtpTime (this DateTime dateTime)
        {
            // Whole seconds go into Seconds and the remainder is scaled by uint.MaxValue, so 1.5 s
            // after the epoch gives Seconds 1 and Fraction 2147483647.
            var timeSpan = dateTime.Subtract(NtpEpoch);
            var secondsPart = (uint) Math.Truncate(timeSpan.TotalSeconds);
            var fractionPart = (uint)((timeSpan.TotalSeconds - Math.Truncate(timeSpan.TotalSeconds)) * uint.MaxValue);

            return new NtpTime(secondsPart, fractionPart);
        }

        public static DateTime ToDateTime(this NtpTime ntpTime)
        {
            // Reverses the fraction scaling into milliseconds, so Fraction 2147483647 yields just
            // under 500 ms.
            double milliseconds = ((double)ntpTime.Fraction / uint.MaxValue) * 1000.0;
            return (NtpEpoch.AddSeconds(ntpTime.Seconds)).AddMilliseconds(milliseconds);
        }

        public static string ToClockString(this DateTime dateTime)
            => dateTime.ToString(ClockFormats[0], CultureInfo.InvariantCulture);

        /// <summary>
        /// Accepts both clock forms, with or without milliseconds, while ToClockString always
        /// writes the millisecond form.
        /// </summary>
        public static DateTime ToDateTimeFromClock(this string clockString)
            => DateTime.ParseExact(clockString, ClockFormats, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);

        public static string ToNptString(this DateTime dateTime)
            => dateTime.Subtract(DateTime.MinValue).TotalSeconds.ToString(CultureInfo.InvariantCulture);

        public static DateTime ToDateTimeFromNpt(this string nptString)
        {
            if ((nptString is null) || (nptString.Length == 0)) throw new ArgumentNullException(nameof(nptString));

            if (nptString == "now") throw new RtspException("now not supported");

            // An hours:mm:ss form such as 1:02:03.5 splits only at the first colon, giving hours 1
            // and a 02:03.5 minute-second span.
            if (nptString.Contains(":"))
            {
                var pair = nptString.Split(new[] { ':' }, 2);
                var hours = double.Parse(pair[0], CultureInfo.InvariantCulture);
                var time = TimeSpan.ParseExact(pair[1], "mm\\:ss\\.FFFFFFF", CultureInfo.InvariantCulture);
                return DateTime.MinValue.AddHours(hours).Add(time);
            }

            var seconds = double.Parse(nptString, CultureInfo.InvariantCulture);
            return DateTime.MinValue.AddSeconds(seconds);
        }
    }
}
