namespace EvtaRel.UI.Profile.Edit;

public enum PayeeMode
{
    Searching,
    Match,
    New,
    Self,
}
