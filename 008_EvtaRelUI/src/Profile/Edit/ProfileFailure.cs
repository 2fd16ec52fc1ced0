/*
 * Profile failures. None is zero, Storage shares Fault's value, and Rejected shares Refusal's.
 */
namespace EvtaRel.UI.Profile.Edit;

public enum ProfileFailure
{
    None,
    Refusal,
    Fault,
    Connectivity,
    Storage = Fault,
    Rejected = Refusal,
}
