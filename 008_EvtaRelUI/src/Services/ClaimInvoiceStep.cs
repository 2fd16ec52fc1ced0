/*
 * Six invoice steps, from unopenable and no text to ask and fill.
 */
namespace EvtaRel.UI.Services;

public enum ClaimInvoiceStep
{
    Unopenable,
    NoText,
    NotAnInvoice,
    WrongClient,
    Ask,
    Fill,
}
