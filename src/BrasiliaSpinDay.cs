/*
 * Derives yyyy-MM-dd day keys at a fixed UTC-3 offset, gives the time until the next UTC-3
 * midnight, and checks day strings in that format.
 */
using System; using System.Globalization;
public static class BrasiliaSpinDay
{
    public static string Key(DateTimeOffset utc)
    {
        return utc.ToOffset(TimeSpan.FromHours(-3)).ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
    }
    public static TimeSpan UntilReset(DateTimeOffset utc)
    { var br=utc.ToOffset(TimeSpan.FromHours(-3)); return br.Date.AddDays(1)-br.DateTime; }
    public static bool Valid(string day) => DateTime.TryParseExact(day,"yyyy-MM-dd",CultureInfo.InvariantCulture,DateTimeStyles.None,out _);
}
