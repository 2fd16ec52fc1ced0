namespace EvtaRel.UI.Profile.Edit;

public enum PayeeMode
{
    Searching,
    Match,
    New,
    Self,
    /// <summary>An existing payee is used: <see cref="Match"/>.</summary>
    Existing = Match,
}
