using System;
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Management;

// What a person waits for, per screen: how many they opened and how long the server held each one,
// over a day range.

/// <summary>How long each screen kept a person waiting, over a range of days.</summary>
public sealed record ScreenLoadReading(
    int Days,
    bool Ready,
    IReadOnlyList<ScreenLoadRow> Screens,
    int Batches,
    DateTime? NewestUtc)
{
    /// <summary>
    /// Ready is false and Screens is an empty array rather than null, with no batches and no newest
    /// time; Days is kept so the requested range still shows.
    /// </summary>
    public static ScreenLoadReading NotReady(int days) =>
        new(days, false, Array.Empty<ScreenLoadRow>(), 0, null);
}
