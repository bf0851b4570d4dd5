/*
 * Holds client build identifiers and target platform, and gives the current UTC time as whole
 * milliseconds since the Unix epoch.
 */
using System;

public static class ClientConfig
{
    public const string VERSION = "0.0.1";
    public const int VERSION_CODE = 1;
    public const string SECRET = "YOUR_CLIENT_SECRET";
    public const string PLATFORM = "android"; // "android", "apple"

    public static long GetTimeStamp()
    {
        return (long)(DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).TotalMilliseconds;
    }
}
