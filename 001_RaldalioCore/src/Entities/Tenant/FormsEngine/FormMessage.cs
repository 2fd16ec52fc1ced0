using Raldalio.Core.Forms;

namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// What letters and emails did about a form, against the form, so that there is one answer to the
/// question of what was said about it.
///
/// Nothing recorded goes out because of this row. By the time one exists something has been sent,
/// or is being sent, and what this keeps is what did, as what was handed to the sender. The subject
/// and what the body was filled with are recorded on what went out, because the form they are filled
/// with changes afterwards and this must say what was actually sent.
///
/// Status is the last word the provider had. The ProviderId is what matches a report back to this
/// row - it is how the provider names what it reports on.
/// </summary>
public class FormMessage
{
    /// <summary>
    /// What was sent about a form, as sent, so the record stays true if the form changes.
    /// </summary>
    public int Id { get; set; }
    public int FormRecordId { get; set; }
    /// <summary>
    /// Required, so every message here belongs to an invitation.
    /// </summary>
    public int FormInvitationId { get; set; }

    /// <summary>
    /// Channel is email or sms; ToAddress is an email or a mobile to match it.
    /// </summary>
    public string Channel { get; set; } = ""; // an info key: email or sms, the address is whatever the channel keeps
    public string TemplateKey { get; set; } = "";
    public string ToAddress { get; set; } = ""; // an email or a mobile number, as sent
    /// <summary>
    /// Email only; null for sms.
    /// </summary>
    public string? Subject { get; set; } // email only, the entered one
    /// <summary>
    /// Null when the form type has no officers.
    /// </summary>
    public string? ApprovedBy { get; set; } // its name, as a tenant enters it on the form type, and null if it has no officers
    public int? SentByUserId { get; set; }

    /// <summary>
    /// The body as sent, not built again from the current form.
    /// </summary>
    public string Body { get; set; } = ""; // as handed to the sender
    /// <summary>
    /// When handed to the sender, not when drafted.
    /// </summary>
    public DateTime At { get; set; } // when it was put with the sender, not when the letter was drafted

    /// <summary>
    /// The provider's last word, with StatusAt and StatusNote; reports are matched by ProviderId.
    /// </summary>
    public FormMessageStatus Status { get; set; }
    public DateTime? StatusAt { get; set; }
    public string? StatusNote { get; set; } // why it bounced or failed, from the provider
    public string? ProviderId { get; set; } // the provider's own reference for it
    /// <summary>
    /// Attachment names split by ';', for example "a.pdf;b.pdf".
    /// </summary>
    public string? Attachments { get; set; } // the names of what was attached, e.g. "Incapacity_certificate.pdf;Observation_sheet.pdf"
}
