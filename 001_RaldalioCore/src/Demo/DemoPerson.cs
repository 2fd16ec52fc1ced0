using Raldalio.Core.Enums;

namespace Raldalio.Core.Demo;

/// <summary>
/// One person in the demo's office. Everything is a pure function of the values it is made
/// from, so the same values are the same person on every machine and in every run.
/// </summary>
public sealed record DemoPerson(
    int Id,
    string First,
    string Last,
    Gender Gender,
    DemoPersonKind Kind,
    int TeamId,
    DemoPosition Position)
{
    /// <summary>
    /// First and last name with a single space between.
    /// </summary>
    public string Name => $"{First} {Last}";

    /// <summary>
    /// The person's home address.
    /// </summary>
    public string Email => $"{First}.{Last}".ToLowerInvariant().Replace(" ", "") + $"@example.co.nz";

    /// <summary>The domain of the work addresses.</summary>
    public const string WorkDomain = "raldaliodemo.example.co.nz";

    /// <summary>
    /// Spaces are stripped and case lowered: "Mary Ann" and "Le Roux" give "mary ann.le roux" then
    /// "maryann.leroux@" plus the domain.
    /// </summary>
    public string WorkEmail => $"{First}.{Last}".ToLowerInvariant().Replace(" ", "") + "@" + WorkDomain;

    /// <summary>
    /// A mobile number made from the id.
    /// </summary>
    public string Mobile => $"021 555 {Id % 10_000:0000}";

    /// <summary>
    /// Whether their position puts them on the front line.
    /// </summary>
    public bool FrontLine => Position is DemoPosition.Supervisor or DemoPosition.Driver;
}
