using System;

namespace Raldalio.Core.Entities.Tenant.Outlook;

/// <summary>
/// At most one PERSON calendar per Raldalio user — never a group or a shared
/// resource. Each <c>Send*</c> flag is one kind of fact: all on by
/// default, each turned off alone. <see cref="BringIn"/> stays here so a
/// later change can read it; only Send is drawn for the organiser today.
/// </summary>
public class OutlookCalendarLink
{
    /// <summary>
    /// The link's own key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The Raldalio user, with at most one person calendar each.
    /// </summary>
    public int UserId { get; set; }

    /// <summary>
    /// Defaults to empty rather than null.
    /// </summary>
    public string Address { get; set; } = "";

    /// <summary>The mailbox's stable Entra account GUID.</summary>
    public string MicrosoftUserId { get; set; } = "";

    /// <summary>
    /// The directory account the mailbox belongs to — the handle that
    /// matching follows when the mailbox is reissued under a new GUID.
    /// </summary>
    public string DirectoryId { get; set; } = "";

    /// <summary>
    /// Each Send flag starts on and is switched off on its own.
    /// </summary>
    public bool SendOut { get; set; } = true;

    /// <summary>
    /// Starts on, like the other Send flags.
    /// </summary>
    public bool SendShifts { get; set; } = true;

    /// <summary>
    /// Starts on, like the other Send flags.
    /// </summary>
    public bool SendMeetings { get; set; } = true;

    /// <summary>
    /// Starts on, like the other Send flags.
    /// </summary>
    public bool SendPlanned { get; set; } = true;

    /// <summary>Turning it on needs a named Raldalio path into <see cref="UserId"/>'s calendar.</summary>
    public bool BringIn { get; set; } = true;

    /// <summary>
    /// When the link was made; MatchedAt records the later matching.
    /// </summary>
    public DateTime LinkedAt { get; set; }

    /// <summary>
    /// Worker/Invited mail accepted automatically, only where Exchange
    /// leaves the decision to the recipient rule.
    /// </summary>
    public bool SendLeave { get; set; }

    /// <summary>
    /// The mailbox's CURRENT calendar id, kept because Graph follows a move
    /// from the original <c>id</c> — null until the
    /// matching phase finds or creates it.
    /// </summary>
    public string RaldalioCalendarId { get; set; }

    /// <summary>
    /// Null until matching has found or made the calendar.
    /// </summary>
    public DateTime? MatchedAt { get; set; }

    /// <summary>
    /// The condition that stopped passes on this calendar, named for the
    /// screen. Null = trusted; published passes refuse
    /// to send things anywhere while this is set.
    /// </summary>
    public string Problem { get; set; }

    /// <summary>
    /// First pass that found no usable calendar on this mailbox — when
    /// a second clear pass follows, Raldalio makes its own. Null again the
    /// moment one is found.
    /// </summary>
    public DateTime? WantedAt { get; set; }

    /// <summary>
    /// Set when the organiser stopped this connection: the row STAYS so
    /// the promise holds while the cleanup attempts run on later passes;
    /// never cleared.
    /// </summary>
    public DateTime? StoppedAt { get; set; }
}
