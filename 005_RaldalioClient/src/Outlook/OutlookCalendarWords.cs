using System.Globalization;
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Core.Outlook;
using Raldalio.Core.Time;

namespace Raldalio.Client.Outlook;

/// <summary>
/// The words of the Outlook calendar settings, cards and slideouts.
/// </summary>
public static class OutlookCalendarWords
{
    // Top level: to and from, then sending out.
    public const string Title = "Outlook calendar";
    public const string Lead = "Your roster in your Outlook, and your Outlook on your roster.";

    /// <summary>The card's heading above the "to Outlook" lines.</summary>
    public const string ToOutlook = "To Outlook";

    /// <summary>The card's heading above the "from Outlook" lines.</summary>
    public const string FromOutlook = "From Outlook";

    // Sending out: shifts, and meetings and supervisions.
    public const string SendOut = "Put my roster in Outlook";
    /// <summary>
    /// This promise, like About1, is the wording the user agrees to when sending out; keep it in
    /// line with what the link does.
    /// </summary>
    public const string SendOutWhat = "In a calendar of its own called Raldalio. Nothing in your own calendar is changed.";
    public const string Shifts = "Shifts";
    public const string Meetings = "Meetings and supervisions";

    /// <summary>The Planned meeting's own name for its time.</summary>
    public const string Planned = "Blocked-out time";

    /// <summary>Leave approved on the user's roster, in the user's words.</summary>
    public const string Leave = "Approved leave";

    /// <summary>How approved leave lands in Outlook.</summary>
    public const string LeaveWhat = "As all-day events";

    // Bringing Outlook events in.
    public const string BringIn = "Show my Outlook events on my roster";

    /// <summary>The sentence under the switch.</summary>
    public const string BringInWhat = "Anyone else who can open your roster sees them as Busy.";

    public const string Link = "Link my Outlook calendar";
    public const string Linking = "Linking…";
    public const string Unlink = "Unlink";
    public const string MatchNow = "Match now";
    /// <summary>
    /// The calendar link uses the mailbox account, so Link stays blocked until that account is
    /// linked.
    /// </summary>
    public const string NeedsMailbox = "Link your Microsoft account above first. Your calendar is linked with the same account.";

    public const string Card = "Outlook";
    public const string Slideout = "Outlook event";
    public const string MakePlanned = "Block out this time";

    /// <summary>The button that hands the shown occurrence to Outlook itself, where Outlook owns editing and sending.</summary>
    public const string OpenInOutlook = "Open in Outlook";

    /// <summary>
    /// Shown on the user's own Outlook events, which cannot be edited here; OthersNote is the
    /// matching line for someone else's.
    /// </summary>
    public const string OnlyOutlookChanges = "This is in your Outlook calendar. Change it in Outlook.";
    public const string OthersNote = "This is in their Outlook calendar. Only they can see what it says.";
    /// <summary>
    /// These events are never paid, claimed or counted in hours; About2 says the same and must stay
    /// in line with this.
    /// </summary>
    public const string NotPaid = "Not a shift: never paid, claimed or counted in hours.";
    public const string MadePlanned = "The time is blocked out on your roster.";

    public const string About1 = "Your shifts, meetings and blocked-out time go into a calendar called Raldalio in your Outlook, and change when your roster changes. A change made to them in Outlook is put back, so change them in Raldalio.";
    public const string About2 = "Your own Outlook events show on your roster as grey cards. They are never paid, claimed or counted.";
    public const string About3 = "Raldalio matches your calendar every few minutes, also while the app is closed.";

    /// <summary>The one-word state of the link.</summary>
    public static string Figure(OutlookCalendarStateDto s) => !s.Linked ? "Not linked"
        : s.Problem != null ? "Needs attention" : s.Waiting ? "Matching" : "Linked";

    /// <summary>The second line on the Outlook slideout: what the last match of your calendar found.</summary>
    public static string Matched(OutlookCalendarStateDto s) =>
        s.Problem ?? (s.Waiting || s.MatchedAt == null ? "Matching for the first time in the next few minutes."
            : $"Last matched {When(NzClock.FromUtc(s.MatchedAt.Value))}.");

    /// <summary>The sentence naming what the organisation chose a shift to say in Outlook.</summary>
    public static string WhatAShiftSays(OutlookCalendarStateDto s) =>
        $"Your organisation chose what a shift says in Outlook: {Lower(s.ShiftDetailWords)}. Never notes, routines or anything about health.";

    /// <summary>The "who can see" promise the card makes.</summary>
    public static string OthersSee(OutlookCalendarStateDto s) => $"Anyone else who can open your roster sees: {Lower(s.OthersSeeWords)}.";

    /// <summary>
    /// Without a link time this reads just "Linked". The date is turned to New Zealand time first,
    /// so a link made late in the UTC day shows the local date.
    /// </summary>
    public static string LinkedAs(OutlookCalendarStateDto s) =>
        s.LinkedAt is { } at ? $"Linked {NzClock.FromUtc(at).ToString("d MMM yyyy", CultureInfo.GetCultureInfo("en-NZ"))}" : "Linked";

    /// <summary>An Outlook event in the week: when, and whether it is all-day.</summary>
    public static string Span(ApptOutlookEventDto e)
    {
        // The culture is fixed to en-NZ, so day and month names and their order do not follow the
        // computer's own settings.
        var nz = CultureInfo.GetCultureInfo("en-NZ");
        if (e.AllDay)
        {
            // An all-day event's end is the day after its last day, so a Monday-to-Wednesday event
            // ends on Thursday and shows as Monday to Wednesday. An end on or before the start day
            // shows the start day alone.
            var last = e.End.Date > e.Start.Date ? e.End.Date.AddDays(-1) : e.Start.Date;
            return (last > e.Start.Date
                ? $"{e.Start.ToString("ddd d MMM", nz)} to {last.ToString("ddd d MMM", nz)}"
                : e.Start.ToString("ddd d MMM", nz)) + ", all day";
        }
        // A timed event shows only its start day, even when it ends on a later day.
        return $"{e.Start.ToString("ddd d MMM", nz)}, {OutlookCalendarRules.Clock(e.Start)} to {OutlookCalendarRules.Clock(e.End)}";
    }

    /// <summary>
    /// Takes a New Zealand time and compares it with NzClock.Today, so "today" and "yesterday"
    /// follow the local calendar day, not the UTC one.
    /// </summary>
    private static string When(DateTime nz) =>
        nz.Date == NzClock.Today ? $"today at {OutlookCalendarRules.Clock(nz)}"
        : nz.Date == NzClock.Today.AddDays(-1) ? $"yesterday at {OutlookCalendarRules.Clock(nz)}"
        : $"{nz.ToString("d MMM", CultureInfo.GetCultureInfo("en-NZ"))} at {OutlookCalendarRules.Clock(nz)}";

    // Lower-cases the first letter, for words used mid-sentence.
    private static string Lower(string s) => s.Length == 0 ? s : char.ToLowerInvariant(s[0]) + s[1..];
}
