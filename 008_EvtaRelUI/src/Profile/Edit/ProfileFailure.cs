namespace EvtaRel.UI.Profile.Edit;

public enum ProfileFailure
{
    None,
    Refusal,
    Fault,
    Connectivity,
}
