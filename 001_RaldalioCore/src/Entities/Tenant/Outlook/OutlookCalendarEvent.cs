using System;

namespace Raldalio.Core.Entities.Tenant.Outlook;

/// <summary>
/// One thing an IN link read off its Outlook calendar: what comes in is
/// shown only — no request, approval, notification, away annotation or
/// booking is made from it. Outlook's own recurrence stays behind the event;
/// the per-occurrence rows are a later decision.
/// Carries no keys but <see cref="UserId"/>.
/// </summary>
public class OutlookCalendarEvent
{
    /// <summary>
    /// The row's own key.
    /// </summary>
    public int Id { get; set; }

    /// <summary>
    /// The only key the row carries.
    /// </summary>
    public int UserId { get; set; }

    /// <summary>Microsoft Graph's event id, never shown.</summary>
    public string EventId { get; set; } = "";

    /// <summary>
    /// Defaults to empty rather than null.
    /// </summary>
    public string Subject { get; set; } = "";

    /// <summary>Null/empty when Outlook gave the event no place.</summary>
    public string Location { get; set; }

    /// <summary>The invitation's organiser, named on the person's own screen.</summary>
    public string Organiser { get; set; }

    /// <summary>
    /// Start of the event as read from Outlook.
    /// </summary>
    public DateTime Start { get; set; }

    /// <summary>
    /// End of the event as read from Outlook.
    /// </summary>
    public DateTime End { get; set; }

    /// <summary>
    /// True for an all-day event; Start and End still hold the dates.
    /// </summary>
    public bool AllDay { get; set; }

    /// <summary>
    /// Private events are kept here too, so a screen must honour this flag itself.
    /// </summary>
    public bool Private { get; set; }

    /// <summary>Opens the event in Outlook itself.</summary>
    public string WebLink { get; set; }

    /// <summary>
    /// The planned work this item IS, shown once instead of twice, by the
    /// organiser only — never to the person whose calendar it stands in.
    /// A VERIFIED outside-read match, written from the signed wiring
    /// identity for a shift or a meeting and from the verified
    /// <c>raldalio.task</c> token for a planned item; null for the
    /// ordinary event of another kind.
    /// </summary>
    public int? PlannedId { get; set; }

    /// <summary>When the outside pass wrote this item.</summary>
    public DateTime ReadAt { get; set; }
}
