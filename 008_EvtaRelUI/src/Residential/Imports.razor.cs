/*
 * Declares a class whose only member, a protected method, does nothing.
 */
namespace EvtaRel.UI.Residential;

public class _Imports
{
    protected void Execute() { }
}
