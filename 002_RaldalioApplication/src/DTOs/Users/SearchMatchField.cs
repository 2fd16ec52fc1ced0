namespace Raldalio.Application.DTOs.Users;

/// <summary>
/// One matched field on a search result: which field it is, how to label
/// it, and its value. Computed identically for the query and sample passes so a
/// match line never changes as the proportion of loaded results moves.
/// </summary>
public record SearchMatchField(string FieldKey, string Label, string Value, bool Visible);
