using System.Text.Json.Serialization;

namespace Raldalio.Core.Offline.Copy;

/// <summary>
/// One section's state for a subject: copied or withheld, with the instant until which a withheld
/// section stays closed, or null when nothing holds it back.
/// </summary>
public sealed record CopySectionState(
    string Section,
    bool Copied,
    [property: JsonConverter(typeof(CopyUtcConverter))]
    DateTime? OpenUntilUtc = null);
