using System;

namespace Raldalio.Core.Entities.Tenant.Users;

/// <summary>
/// One person's own rail arrangement, the layout
/// record's sibling: a blank layout is how the rail is turned off for this
/// person, stored as simply as the dashboard one is.
/// </summary>
public class RailLayoutRecord
{
    public int UserId { get; set; }
    /// <summary>
    /// An empty string turns the rail off for this person.
    /// </summary>
    public string LayoutJson { get; set; } = "";
    public DateTime UpdatedAt { get; set; }
}
