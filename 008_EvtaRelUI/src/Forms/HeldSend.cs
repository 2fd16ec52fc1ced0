/*
 * Outcome of a held send: none, saved, not reached or refused.
 */
namespace EvtaRel.UI.Forms;

public enum HeldSend
{
    None,
    Saved,
    NotReached,
    Refused,
}
