using Raldalio.Core.Enums;

namespace Raldalio.Core;

/// <summary>
/// Which authority creating a person asks for, by the authority level the new person is given.
/// </summary>
public static class CreatePersonRules
{
    /// <summary>The authority key a caller needs to create a person at this level.</summary>
    /// <remarks>
    /// Contractors and clients each have their own key; every other level needs the plain one.
    /// </remarks>
    public static string KeyFor(AuthorityLevel level) => level switch
    {
        AuthorityLevel.Contractor => "USERS_CREATE_CONTRACTOR",
        AuthorityLevel.Client => "USERS_CREATE_CLIENT",
        _ => "USERS_CREATE",
    };
}
