namespace EvtaRel.UI.Profile.Agreements;

/// <summary>How the agreement bar opens a line: a fresh agreement, or the live one's record.</summary>
public sealed record AgreementOpen(int LineId, int? AgreementId, AgreementOpenKind Kind);
