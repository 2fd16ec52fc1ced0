/*
 * Turns an UpdateHold into the English the user sees. Sentence gives reason-specific wording for
 * the RestartNow moment, and for any other moment it puts "An update is ready." before Band's
 * shorter clause. DownloadSentence speaks only for holds caused by waiting changes. When formats a
 * hold's end time on the clock from NzClock.ToNz. A count of 1 gets singular wording, and any
 * other count gets the plural with the number.
 */
using System.Globalization;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Updates;

/// <summary>
/// What a held install says to the user.
/// </summary>
public static class UpdateHoldWording
{
    /// <summary>
    /// The banner sentence for a hold and a moment, or null where
    /// nothing is held back.
    /// </summary>
    public static string? Sentence(UpdateHold hold, UpdateMoment moment, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(hold);

        // Only RestartNow gets full sentences per reason; every other moment goes through Band
        // below.
        if (moment == UpdateMoment.RestartNow)
            return hold.Reason switch
            {
                UpdateHoldReason.UnconfirmedWrite =>
                    "Some of your typing is not kept on this computer yet, so the update waits. Save your work, then press Restart now again.",

                UpdateHoldReason.OpenForms =>
                    hold.Count == 1
                        ? "A form is open with typing that is kept only while Raldalio stays open, "
                          + "so the update waits. Save or close it, then press Restart now again."
                        : $"{hold.Count} forms are open with typing that is kept only while Raldalio "
                          + "stays open, so the update waits. Save or close them, then press Restart now again.",

                UpdateHoldReason.WaitingItems => Waiting(hold, nowUtc),

                // a reason with no wording says nothing
                _ => null,
            };

        // Band is null for UpdateHoldReason.None or a reason it has no wording for, so the banner
        // is null too.
        var band = Band(hold);
        return band is null ? null : "An update is ready. " + band;
    }

    /// <summary>
    /// What keeps the install of a ready update back, or null where
    /// nothing does.
    /// </summary>
    public static string? Band(UpdateHold hold)
    {
        ArgumentNullException.ThrowIfNull(hold);
        return hold.Reason switch
        {
            UpdateHoldReason.UnconfirmedWrite => "It waits until your typing is kept on this computer.",
            UpdateHoldReason.OpenForms => "It waits until the open forms are saved or closed.",
            UpdateHoldReason.WaitingItems => "It will install after the changes waiting on this computer are sent.",
            _ => null,
        };
    }

    private static string Waiting(UpdateHold hold, DateTime nowUtc)
    {
        var sentence = hold.Count == 1
            ? "An update is ready. It will install after your waiting change is sent."
            : $"An update is ready. It will install after your {hold.Count} waiting changes are sent.";

        // With no end time the sentence stops here; holds for waiting items from
        // UpdateHoldRules.Decide always carry one.
        if (hold.UntilUtc is not { } until)
            return sentence;

        var they = hold.Count == 1 ? "it has" : "they have";
        return $"{sentence} If {they} not gone by {When(until, nowUtc)}, the update installs at the next restart.";
    }

    /// <summary>
    /// The wording for a download held back by waiting changes, or
    /// null for any other hold.
    /// </summary>
    public static string? DownloadSentence(UpdateHold hold, DateTime nowUtc)
    {
        ArgumentNullException.ThrowIfNull(hold);
        if (hold.Reason != UpdateHoldReason.WaitingItems)
            return null;

        // Only a count of exactly 1 is singular, so a count of 0 would read "Your 0 waiting
        // changes are".
        var (what, they) = hold.Count == 1
            ? ("Your waiting change is", "it has")
            : ($"Your {hold.Count} waiting changes are", "they have");

        var sentence = what + " sent first, so the download waits.";
        return hold.UntilUtc is { } until
            ? $"{sentence} Press Download now again once {they} gone, or after {When(until, nowUtc)}."
            : sentence + " Press Download now again once " + they + " gone.";
    }

    internal static string When(DateTime utc, DateTime nowUtc)
    {
        // Both times pass through NzClock.ToNz before their dates are compared, so "today" and
        // "tomorrow" follow that clock's calendar day rather than UTC's.
        var local = NzClock.ToNz(utc);
        var day = NzClock.ToNz(nowUtc).Date;

        // For example, if now is 9pm on a given day and the hold ends at 10am the next day, this
        // gives "tomorrow"; two or more days ahead it gives a date such as "5 Mar".
        var when = local.Date == day ? "today"
            : local.Date == day.AddDays(1) ? "tomorrow"
            : local.ToString("d MMM", CultureInfo.InvariantCulture);

        // Invariant culture gives "AM" or "PM", which is then lowercased, so a time of 3:05 in the
        // afternoon reads "3:05pm tomorrow".
        return local.ToString("h:mmtt", CultureInfo.InvariantCulture).ToLowerInvariant() + " " + when;
    }
}
