// Stand-in for an NTP time source (not a network client): a UTC clock that the host's frames advance.
using System;

namespace Ntp
{
    public static class NtpClock
    {
        static DateTime now = DateTime.UtcNow;
        public static DateTime UtcNow => now;
        public static void Advance(TimeSpan delta) => now += delta;
        public static void Set(DateTime utc) => now = utc;
    }
}
