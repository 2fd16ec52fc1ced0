namespace Raldalio.Application.Exceptions;

/// <summary>
/// A session full of a person's own — their feedback, their consents,
/// their photograph — has no account on the organisation: it was made in
/// ValraNix, and ValraNix is not an organisation. Lets the controller say
/// so plainly instead of reporting an empty database, which is what the
/// query against an organisation that means none of it would give.
/// </summary>
public sealed class PlatformSessionException() : InvalidOperationException("This part of Raldalio is not used in the ValraNix organisation.")
{
    /// <summary>The stable code the interface turns into words.</summary>
    public static string Code => "NOT_IN_VALRANIX";
}
