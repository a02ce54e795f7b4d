/*
 * Holds an NTP time as two unsigned integers, seconds and fraction.
 */
namespace Ixdalin.Dralevo.Rtsp.Common.Base
{
    public record struct NtpTime
    {
        public NtpTime(uint seconds, uint fraction)
        {
            Seconds = seconds;
            Fraction = fraction;
        }

        internal uint Seconds { get; set; }

        internal uint Fraction { get; set; }

        public override string ToString()
        {
            // Prints the raw fraction integer, not a decimal part: seconds 5 with fraction
            // 2147483648 gives 5.2147483648.
            return $"{Seconds}.{Fraction}";
        }
    }
}
