/*
 * Passkey endings are numbered from one, so zero is no named ending.
 */
namespace EvtaRel.UI.Services.ComputerSignIn;

public enum PasskeyBrowserEnding
{
    Done = 1,
    Cancelled,
    Exists,
    Failed,
}
