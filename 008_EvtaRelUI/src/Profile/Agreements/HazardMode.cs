/*
 * Three hazard modes: confirm, do or read.
 */
namespace EvtaRel.UI.Profile.Agreements;

public enum HazardMode
{
    Confirm,
    Do,
    Read,
}
