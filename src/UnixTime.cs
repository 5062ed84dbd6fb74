/*
 * Converts between DateTime and Unix time in whole seconds (UTC).
 */
using System;

public static class UnixTime
{
	private static readonly DateTime UNIX_EPOCH = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

	public static long Now()
	{
		return FromDateTime(DateTime.UtcNow);
	}

	public static long FromDateTime(DateTime date_time)
	{
		return (long)(date_time.ToUniversalTime() - UNIX_EPOCH).TotalSeconds;
	}

	public static DateTime FromUnixTime(long unix_time)
	{
		return UNIX_EPOCH.AddSeconds(unix_time).ToLocalTime();
	}
}
