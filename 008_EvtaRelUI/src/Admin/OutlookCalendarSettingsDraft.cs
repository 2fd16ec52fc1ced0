/*
 * Keeps the organisation's saved Outlook calendar settings next to four nullable edits, where null
 * means the field was not touched. The Now properties merge each edit over the saved value,
 * Changes counts the edits that differ from it, and SaveAsync sends the merged values, takes the
 * server's reply as the new Saved and clears the edits. Most members read Saved with a
 * null-forgiving operator, so they need Saved loaded before use. The rest turns the settings into
 * display text: a sample shift line, the Microsoft approval status and how many people have
 * linked.
 */
using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core;
using Raldalio.Core.Outlook;
using Raldalio.Core.Time;

namespace EvtaRel.UI.Admin;

/// <summary>Unsaved changes to the organisation's Outlook calendar settings.</summary>
public sealed class OutlookCalendarSettingsDraft
{
    public const string Title = "Outlook calendars";

    public const string Sub =
        "Staff link their Outlook calendar in Settings, Linked accounts. Their roster "
        + "goes into a calendar of its own called Raldalio in their Outlook, and their "
        + "own Outlook events show on their roster. Raldalio's server matches them "
        + "every few minutes, also while the app is closed, once your organisation's "
        + "Microsoft administrator has approved Raldalio.";

    public static readonly IReadOnlyList<OutlookShiftDetail> Details = Enum.GetValues<OutlookShiftDetail>();

    public static readonly IReadOnlyList<OutlookOthersSee> Others = Enum.GetValues<OutlookOthersSee>();

    public OutlookCalendarSettingsDraft(OutlookCalendarSettingsDto? saved)
    {
        Saved = saved;
    }

    // The saved settings. Null if not loaded.
    public OutlookCalendarSettingsDto? Saved { get; private set; }

    /// <summary>
    /// Null means no edit. A value equal to the saved one is kept but not counted by Changes.
    /// </summary>
    public bool? Enabled { get; set; }
    public byte? ShiftDetail { get; set; }
    public byte? OthersSee { get; set; }
    public bool? BookingWarns { get; set; }

    /// <summary>
    /// Each Now value prefers the edit and otherwise falls back to Saved, so it fails if Saved is
    /// null.
    /// </summary>
    public bool EnabledNow => Enabled ?? Saved!.Enabled;
    public byte ShiftDetailNow => ShiftDetail ?? Saved!.ShiftDetail;
    public byte OthersSeeNow => OthersSee ?? Saved!.OthersSee;
    public bool BookingWarnsNow => BookingWarns ?? Saved!.BookingWarns;

    public int Changes
    {
        get
        {
            int n = 0;
            // Setting a field back to its saved value is not a change: Enabled true over a saved
            // true adds nothing to n.
            if (Enabled is { } e && e != Saved!.Enabled)
            {
                n++;
            }

            if (ShiftDetail is { } d && d != Saved!.ShiftDetail)
            {
                n++;
            }

            if (OthersSee is { } o && o != Saved!.OthersSee)
            {
                n++;
            }

            if (BookingWarns is { } w && w != Saved!.BookingWarns)
            {
                n++;
            }

            return n;
        }
    }

    /// <summary>The example shift.</summary>
    public string Example
    {
        get
        {
            var detail = (OutlookShiftDetail)ShiftDetailNow;
            // Fixed sample names show how the chosen detail level shapes the subject and location.
            // A null location leaves off the ", at" part.
            var where = OutlookCalendarRules.ShiftLocation("Westbrook", "8 Example Road, Westbrook", detail);
            return OutlookCalendarRules.ShiftSubject(new[] { "Sam Rivers" }, "One to One", detail)
                + (where is null ? "" : ", at " + where);
        }
    }

    /// <summary>What turning this on needs from the Microsoft administrator, in plain English.</summary>
    public string Approval
    {
        get
        {
            var server = Saved!;
            // The checks run in order (server not ready, then a problem the server reported, then
            // whether approval has been seen), and the first that matches decides the text.
            if (!server.ServerReady)
            {
                return "Outlook calendars are not set up on this Raldalio server yet.";
            }

            if (server.Problem is { } problem)
            {
                return problem;
            }

            if (server.ApprovedSeenAt is not { } seen)
            {
                // With no approval seen, a known DirectoryId means approval is pending. Without
                // one, nobody has linked yet.
                return server.DirectoryId is null
                    ? "Not known yet. Once the first person links their calendar, the link for your Microsoft administrator shows here."
                    : "Waiting for your Microsoft administrator to approve Raldalio, with the link below.";
            }

            // The UTC time is turned into New Zealand local time, then shown as day, month and
            // clock time.
            var at = NzClock.FromUtc(seen);
            return "Approved. Raldalio last reached Microsoft for your organisation on "
                + at.ToString("d MMM", NzCulture.Nz) + " at " + OutlookCalendarRules.Clock(at) + ".";
        }
    }

    public string LinkedWords => Saved!.Linked switch
    {
        0 => "Nobody has linked a calendar yet.",
        1 => "1 person has linked their calendar.",
        var n => $"{n} people have linked their calendars."
    };

    /// <summary>Put every unsaved change back to what was saved.</summary>
    public void Discard()
    {
        Enabled = null;
        ShiftDetail = null;
        OthersSee = null;
        BookingWarns = null;
    }

    public async Task SaveAsync(IRaldalioApiClient api)
    {
        // All four merged values are sent, not only the fields that were edited.
        var saved = await api.SaveOutlookCalendarSettingsAsync(new OutlookCalendarSettingsDto
        {
            Enabled = EnabledNow,
            ShiftDetail = ShiftDetailNow,
            OthersSee = OthersSeeNow,
            BookingWarns = BookingWarnsNow
        });
        // Saved is replaced before Discard, so the Now values then show what the server stored. If
        // the call throws, Saved and the edits are left as they were.
        Saved = saved;
        Discard();
    }
}
