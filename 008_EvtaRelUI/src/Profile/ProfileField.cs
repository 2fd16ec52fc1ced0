namespace EvtaRel.UI.Profile;

/// <summary>
/// A stacked profile field: a label over its value, with an optional suffix, badge
/// and hint, and a flag for a field the schema has no column for.
/// </summary>
public sealed record ProfileField(
    string Label, string Value,
    string Suffix = null, bool IsRecorded = true,
    string Badge = null, BadgeTone BadgeTone = BadgeTone.Neutral,
    string Hint = null, bool IsSchemaGap = false)
{
    /// <summary>The note shown for a field the schema has no column for.</summary>
    public const string GapNote = "No field for this yet";
}
