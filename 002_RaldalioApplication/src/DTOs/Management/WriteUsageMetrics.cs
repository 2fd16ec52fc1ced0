using ValraNix.Foundation;

namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// A table the app itself writes: the feature it serves, the rate at which it gains rows, how many
/// rows it holds, and how long a row is kept. It also records why the table is kept that long, and
/// whether that retention is not operating.
/// </summary>
public sealed record WriteTableRow(string Name, string Holds, string WrittenBy,
    double? RowsPerDay, long RowsHeld, string Retention, string RetentionWhy,
    bool RetentionInoperative, bool Pinned);

public sealed record WriteSiteRow(string Site, string Fires, double RowsPerDay);

public sealed record DailyWrites(DateOnly Day, long Rows);

/// <summary>
/// A released version, for drawing release lines on the daily-write chart.
/// </summary>
public sealed record ReleaseMark(DateOnly Day, string Version);

/// <summary>
/// Bands of elapsed hours.
/// </summary>
public static class SittingHours
{
    public static readonly IReadOnlyList<int> UpperHours = [1, 2, 4, 8];

    public static int Count => UpperHours.Count + 1;

    /// <summary>
    /// Each edge is exclusive: 59 minutes gives 0, exactly 2 hours gives 2, 8 hours or more gives
    /// 4.
    /// </summary>
    public static int Of(TimeSpan age)
    {
        for (var i = 0; i < UpperHours.Count; i++)
            if (age.TotalHours < UpperHours[i]) return i;
        return UpperHours.Count;
    }

    /// <summary>
    /// A negative part labels as a dash, and any part past the last edge as the open top band, so
    /// out-of-range parts never index past UpperHours.
    /// </summary>
    public static string Label(int part) => part switch
    {
        < 0 => "—",
        0 => $"under {UpperHours[0]} hour",
        _ when part >= UpperHours.Count => $"{UpperHours[^1]} hours or more",
        _ => $"{UpperHours[part - 1]}–{UpperHours[part]} hours",
    };
}

/// <summary>
/// Working-set bands, in MB.
/// </summary>
public static class MemoryBands
{
    /// <summary>Upper edges, in MB — the last is open-ended.</summary>
    public static readonly IReadOnlyList<int> UpperMb =
        [32, 64, 128, 192, 256, 384, 512, 768, 1024, 1536, 2048];

    /// <summary>
    /// One more than the edges, for the open band above 2048 MB.
    /// </summary>
    public static int Count => UpperMb.Count + 1;

    public static int Of(int mb)
    {
        for (var i = 0; i < UpperMb.Count; i++)
            if (mb < UpperMb[i]) return i;
        return UpperMb.Count;
    }

    public static int Percentile(IReadOnlyList<int> counts, double fraction) =>
        ScreenLoadBands.Percentile(counts, fraction);

    /// <summary>
    /// The lower edge stays in plain MB while the upper may switch to GB, so band 9 reads "1024–1.5
    /// GB".
    /// </summary>
    public static string Label(int band) => band switch
    {
        < 0 => "—",
        0 => "under " + Size(UpperMb[0]),
        _ when band >= UpperMb.Count => Size(UpperMb[^1]) + " or more",
        _ => $"{UpperMb[band - 1]}–{Size(UpperMb[band])}",
    };

    /// <summary>
    /// At 1024 and above the value turns to GB with at most one decimal, so 1536 shows "1.5 GB" and
    /// 2048 "2 GB".
    /// </summary>
    public static string Size(int mb) => mb < 1024 ? $"{mb} MB" : $"{mb / 1024d:0.#} GB";
}
