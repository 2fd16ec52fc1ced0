using System.Globalization;
using Raldalio.Core;
using Raldalio.Core.Time;

namespace Raldalio.Application.Common;

/// <summary>An instant written as text, read back and worded as people in New Zealand read it.</summary>
public static class FriendlyTime
{
    /// <summary>
    /// The instant the text names (round-trip or any form with an offset), with its wording in New
    /// Zealand time, such as "4 Oct 2026 at 3:04 pm". A text that names no instant is given back
    /// as it stands, with no instant.
    /// </summary>
    public static (DateTime? Utc, string Text) Split(string text)
    {
        if (!DateTimeOffset.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.AssumeUniversal, out var at))
            return (null, text);
        var utc = at.UtcDateTime;
        var nz = NzClock.FromUtc(utc);
        return (utc, $"{nz.ToString("d MMM yyyy", NzCulture.Nz)} at {nz.ToString("h:mm tt", NzCulture.Nz).ToLowerInvariant()}");
    }
}
