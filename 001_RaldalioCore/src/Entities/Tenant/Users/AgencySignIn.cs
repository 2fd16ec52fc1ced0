namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>One staff sign-in and its window: who, and from when until signed out or told to go.</summary>
public class AgencySignIn
{
    public int Id { get; set; }
    public int AgencyId { get; set; }
    public string FirstName { get; set; } = "";
    public string LastName { get; set; } = "";
    public Guid SessionId { get; set; }
    public int? SiteId { get; set; }
    public DateTime StartedAt { get; set; }
    /// <summary>
    /// Null while the person is still signed in.
    /// </summary>
    public DateTime? EndedAt { get; set; }
}
