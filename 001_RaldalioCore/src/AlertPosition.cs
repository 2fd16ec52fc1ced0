/*
 * Immutable role position whose permission checks consult an administrator flag before its set of
 * held keys.
 */
using System.Collections.Generic;
using Raldalio.Core.Enums;

namespace Raldalio.Core;

public sealed record AlertPosition(int RoleId, string Name, int Rank, AuthorityLevel? Band, IReadOnlySet<string> Keys, bool Administers = false)
{
    public bool Administrator => ManagerRules.IsAdministrator(false, Administers);

    /// <summary>
    /// Administrators pass every key check without Keys being consulted.
    /// </summary>
    public bool Holds(string key) => Administrator || Keys.Contains(key);

    /// <summary>
    /// A null Band makes both IsClient and IsContractor false.
    /// </summary>
    public bool IsClient => Band == AuthorityLevel.Client;

    public bool IsContractor => Band == AuthorityLevel.Contractor;
}
