namespace Raldalio.Application.Updates;

/// <summary>Which what's-new sheet to build and sign.</summary>
/// <remarks>
/// Every staff app's release carries two sheets, and they are not the same
/// document: the act a desk clerk taps and the act a resident sees are different
/// acts with different motions, so each gets its own sheet and its own lines.
/// A single shared sheet would have to read to both, which reads to neither.
///
/// The two sheets share the one ledger, because a sentence belongs to a change
/// rather than to an audience. A change that reaches both sheets is therefore
/// told twice; a change that reaches neither is told to nobody.
///
/// Each app signs, and gates on, its own sheet alone.
/// </remarks>
public enum WhatsNewSheet
{
    /// <summary>
    /// The numeric values may be stored or sent, so they should stay fixed; Pc is the default.
    /// </summary>
    Pc = 0,
    Phone = 1,
}
