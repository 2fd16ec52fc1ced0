/*
 * Declares a class whose only member, a protected Execute method, does nothing.
 */
namespace EvtaRel.UI.Comms;

public class _Imports
{
    protected void Execute()
    {
    }
}
