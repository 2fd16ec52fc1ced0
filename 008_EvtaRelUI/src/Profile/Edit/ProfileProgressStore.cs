namespace EvtaRel.UI.Profile.Edit;

/// <summary>A field on the page, named by its label and its position.</summary>
public readonly record struct FieldAt(string Label, int At);

/// <summary>One held field: its label and position, its base value, and what its inputs hold now.</summary>
public sealed record HeldField(string Label, int At, string Base, string Current);

/// <summary>One field's values when a held answer is taken up: the base value, the Raldalio value and your value.</summary>
public sealed record DraftMove(string Label, int At, string Base, string Raldalio, string Yours);

/// <summary>What restoring a held answer did: when it was held (UTC), how many fields were applied, which fields moved, which were not restored, and whether it was set aside.</summary>
public sealed record DraftRestore(DateTime? HeldAtUtc, int Applied, IReadOnlyList<DraftMove> Moved, IReadOnlyList<HeldField> NotRestored, bool SetAside = false);

/// <summary>The fields of a held answer to apply, the fields that moved, and the fields not restored.</summary>
public sealed record DraftRestorePlan(IReadOnlyList<HeldField> Apply, IReadOnlyList<DraftMove> Moved, IReadOnlyList<HeldField> NotRestored);
