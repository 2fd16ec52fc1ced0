namespace Raldalio.Core.Dashboards;

/// <summary>One tab: an id (a url segment), a name, and what is on it. [Shared] sends it to the others.</summary>
public sealed record DashboardTab(string Id, string Name, DashboardLayout Layout, bool Shared = false);

/// <summary>A tab given to someone else. [Id] is "from-&lt;tab id&gt;", which no one of their own can be.</summary>
public sealed record GivenTab(string From, int FromUserId, DashboardTab Tab)
{
    /// <summary>
    /// The prefix is the same one SafeId refuses, so a given tab's id cannot collide with an id the
    /// receiver keeps.
    /// </summary>
    public string Id => DashboardTabRules.GivenPrefix + Tab.Id;
}
