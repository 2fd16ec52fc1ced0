using System;

namespace Raldalio.Core.Entities.Tenant.Comms;

/// <summary>
/// Communications' own wording table, separate from Broadcasts'
/// wordings (which are about announcements). The first entry is the
/// invitation: the email and text an invited user receives, with a
/// <c>{link}</c> placeholder for their own set-password link.
/// </summary>
public class CommsWording
{
    /// <summary>The key of the wording the invitation uses.</summary>
    public const string Invitation = "invitation";

    /// <summary>
    /// Looked up by key, for example Invitation; the Email and Text bodies carry a {link}
    /// placeholder for the set-password link.
    /// </summary>
    public string Key { get; set; } = "";
    public string? Subject { get; set; }
    public string? Email { get; set; }
    public string? Text { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}
