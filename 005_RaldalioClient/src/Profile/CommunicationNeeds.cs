using Raldalio.Application.DTOs.Users;

namespace Raldalio.Client.Profile;

/// <summary>
/// What the team reads off a person's Flags block — the things that change how staff contact them.
/// One builder for every surface that states them, so the wording stays the same everywhere.
/// </summary>
public static class CommunicationNeeds
{
    /// <summary>
    /// The chip words, in the order the Flags block wires them — contact state, then how they
    /// communicate, then who relays.
    /// </summary>
    /// <remarks>
    /// With <paramref name="own"/> the relay line speaks to the person being contacted
    /// («We contact you through …»); otherwise it is an instruction to staff («Contact via … only»).
    /// </remarks>
    public static IReadOnlyList<string> Words(bool cannotReceiveCalls, bool nonVerbal,
        bool interpreter, bool viaPrimaryOnly, string? viaName, bool own = false)
    {
        // The order of the adds is the order the Flags block shows them, so all surfaces list the
        // same words the same way.
        var words = new List<string>();
        if (cannotReceiveCalls)
        {
            words.Add("Cannot receive calls");
        }
        if (nonVerbal)
        {
            words.Add("Non-verbal");
        }
        if (interpreter)
        {
            words.Add("Interpreter required");
        }
        // The relay word appears only when contact goes via the primary; a name alone adds
        // nothing.
        if (viaPrimaryOnly)
        {
            // A blank or whitespace name falls back to the generic primary contact; a given name
            // is trimmed before use.
            words.Add(own
                ? "We contact you through " + (string.IsNullOrWhiteSpace(viaName)
                    ? "your primary contact"
                    : viaName.Trim())
                : string.IsNullOrWhiteSpace(viaName)
                    ? "Contact via primary contact only"
                    : "Contact via " + viaName.Trim() + " only");
        }
        return words;
    }

    /// <summary>The words for a person's Flags block, in the order the block wires them.</summary>
    public static IReadOnlyList<string> Of(UserDetailDto user, bool own = false) =>
        Words(user.CannotReceiveCalls, user.IsNonVerbal, user.RequiresInterpreter,
            user.ContactViaPrimaryContactOnly, user.EffectiveContactName, own);
}
