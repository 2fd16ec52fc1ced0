/*
 * Declares an empty public class with no members or behaviour.
 */
namespace EvtaRel.UI.Governance;

public class _Imports
{
}
