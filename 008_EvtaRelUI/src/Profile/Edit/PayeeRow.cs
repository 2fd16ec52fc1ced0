namespace EvtaRel.UI.Profile.Edit;

/// <summary>
/// A payee on file, as the selection list shows one. The identity fields make a contractor
/// distinguishable from the picker; the arrangement fields decide what picking them does, which is
/// where a returning archived arrangement diverges from a line that is already current.
/// </summary>
public sealed record PayeeRow(
    int Id,
    string Name,
    string Sub,
    bool Linked,
    int? ArchivedArrangementId = null
);
