/*
 * Four kinds of move: now, compose, confirm or on a PC.
 */
namespace EvtaRel.UI.Forms.Phone;

public enum PfMoveKind
{
    Now,
    Compose,
    Confirm,
    OnPc,
}
