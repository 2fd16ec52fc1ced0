/*
 * Returns the person picked when the request is for someone else, and otherwise the author.
 */
using Raldalio.Core.Forms;

namespace Raldalio.Core.Roster;

/// <summary>Whose leave a request is.</summary>
public static partial class LeaveRequestRules
{
    public static int WorkerOf(IReadOnlyDictionary<string, FormValue> answers, int authorId) =>
        DetailsOf(answers) is { ForSomeoneElse: true, PersonId: { } person } ? person : authorId;
}
