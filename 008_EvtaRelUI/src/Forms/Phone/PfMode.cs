/*
 * One of four modes: writing, reading, waiting or hidden.
 */
namespace EvtaRel.UI.Forms.Phone;

public enum PfMode
{
    Write,
    Read,
    Waiting,
    Hidden,
}
