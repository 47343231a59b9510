/*
 * Reads the current UTC time fresh on each call, as a Unix epoch count in milliseconds or in whole
 * seconds.
 */
using System;

namespace Core.Utils
{
    public static class Date
    {
        public static long GetEpochTimeMills()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeMilliseconds();
        }

        public static long GetEpochTime()
        {
            return DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        }
    }
}
