namespace Raldalio.Application.DTOs.Access;

/// Test people can be more than staff: a client, a family member, or an agency, carry their own Logins too.
public static class TestPersonKinds
{
    /// <summary>
    /// This works in any order because the members are const. If they became static readonly fields
    /// declared below this one, All would hold nulls.
    /// </summary>
    public static IReadOnlyList<string> All { get; } = new[] { Staff, Client, Family, Agency, Contractor };
    public const string Staff = "Staff";
    public const string Client = "Client";
    public const string Family = "Family";
    public const string Agency = "Agency";
    public const string Contractor = "Contractor";
}
