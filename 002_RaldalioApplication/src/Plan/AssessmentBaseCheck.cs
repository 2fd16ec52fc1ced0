namespace Raldalio.Application.Plan;

/// <summary>
/// Judges an incoming save of an assessment by its content tokens:
///
///   done — the incoming form already equals the server's current content, so there is nothing to save.
///
///   save — the server's current content still equals the base the caller read, or the token last sent
///          to it: nothing has changed since, so the incoming form may be saved.
///
///   base changed — the content has changed since the caller read it.
/// </summary>
public static class AssessmentBaseCheck
{
    /// <summary>
    /// Done is checked first, so a repeated save of identical content succeeds even when the base
    /// no longer matches.
    /// </summary>
    public static AssessmentBaseVerdict Judge(
        string? baseToken,
        string? sentToken,
        string currentToken,
        string incomingToken) =>
        incomingToken == currentToken ? AssessmentBaseVerdict.Done
        : currentToken == baseToken || (sentToken is not null && currentToken == sentToken) ? AssessmentBaseVerdict.Save
        : AssessmentBaseVerdict.BaseChanged;
}
