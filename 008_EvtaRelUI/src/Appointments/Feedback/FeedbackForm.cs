using Raldalio.Application.DTOs.AppointmentCentre;
using Raldalio.Client;
using Raldalio.Core.Roster;
namespace EvtaRel.UI.Appointments.Feedback;
/// <summary>What the form is in at a given moment - kept apart from
/// <see cref="FeedbackAsk"/> because it is the part that has to be right.</summary>
/// <remarks>
/// A client's first answer is the face most of them will ever give, so a face alone asks
/// nothing more and sends, and the no-show does not carry a satisfaction reading.
/// </remarks>
public sealed class FeedbackForm
{
    public const string Private = "Your support worker does not see what you say here. Your service manager does.";
    public const string MoreAsk = "What went wrong?";
    public const string ContactAsk = "I would like my service manager to contact me";
    public const string CommentLabel = "Anything else you want to tell us (optional)";
    public const string NoShowHelp = "Choose this if nobody came to support you.";
    public const string Save = "Send";
    public const string Change = "Change my answer";
    public const string Saving = "Sending…";
    public const string Locked = "Your service manager has followed this up. To add anything, tell them.";

    /// <summary>The 1-5 face. Null until picked, and moved off to pick the no-show instead.</summary>
    public int? Rating { get; private set; }

    /// <summary>The shared "they did not come" answer; <see cref="Rating"/> never carries one.</summary>
    public bool NoShow { get; private set; }

    /// <summary>What went wrong - what a manager is routed on.</summary>
    public VisitFeedbackReason Reasons { get; private set; }

    /// <summary>The client's choice and nothing else: we never reach out to someone for being kind.</summary>
    public bool ContactMe { get; set; }

    /// <summary>Free words. Sent trimmed, or not at all when blank.</summary>
    public string Comment { get; set; } = "";

    /// <summary>Opens the form with what was already given, or empty when nothing was.</summary>
    public static FeedbackForm From(ApptFeedbackAskDto ask)
    {
        // With nothing given yet, Rating stays null and NoShow false, so Ready is false and no
        // Send button shows.
        var form = new FeedbackForm();
        if (ask.Given is { } given)
        {
            form.Rating = given.Rating;
            form.NoShow = given.NoShow;
            form.Reasons = given.Reasons;
            form.ContactMe = given.ContactMe;
            // A stored null comment becomes empty, since the textarea binds to a non-null string.
            form.Comment = given.Comment ?? "";
        }
        return form;
    }

    /// <summary>Picks a face, which is all it takes: nothing else is owed.</summary>
    public void Pick(int rating)
    {
        Rating = rating;
        // Picking a face clears the no-show, so Ready can never rest on both answers at once.
        NoShow = false;
    }

    /// <summary>The other answer - the face and the no-show never share a shift.</summary>
    public void PickNoShow()
    {
        // The face is dropped here and Request also sends a null rating whenever NoShow is set, so
        // the two never reach the server together.
        Rating = null;
        NoShow = true;
    }

    /// <summary>
    /// XOR flips just this flag: a reason that is set gets cleared, one that is clear gets set, and
    /// any others stay as they were.
    /// </summary>
    public void Toggle(VisitFeedbackReason reason) => Reasons ^= reason;

    public bool Has(VisitFeedbackReason reason) => Reasons.HasFlag(reason);

    public bool Ready => Rating is not null || NoShow;

    /// <summary>Whether more may be asked - the answers that go to the managers.</summary>
    public bool AsksMore => VisitFeedbackRules.ToManagers(Rating, NoShow);

    /// <summary>What is posted - the reasons and the contact are void below the line so a casual
    /// answer is never routed on fields the client did not mean.</summary>
    public ApptFeedbackRequest Request(string key) => new()
    {
        Key = key,
        Rating = NoShow ? null : Rating,
        NoShow = NoShow,
        Reasons = AsksMore ? Reasons : 0,
        ContactMe = AsksMore && ContactMe,
        Comment = string.IsNullOrWhiteSpace(Comment) ? null : Comment.Trim(),
    };

    /// <summary>The question - the client is asked about the shift and who worked it.</summary>
    public static string Question(ApptFeedbackAskDto ask, DateTime today)
    {
        var first = FirstName(ask.WorkerName);
        var with = string.IsNullOrEmpty(first) ? "" : " with " + first;
        return $"How was your shift{with} {Day(ask.Start, today)}?";
    }

    /// <summary>Speaks a shift as a day name within the week, a short date otherwise.</summary>
    public static string Day(DateTime start, DateTime today)
    {
        // Whole calendar days, with the times of day ignored: a shift at 23:00 yesterday seen at
        // 08:00 today is 1, so "yesterday". A shift dated later than today gives a negative count
        // and falls to the short date.
        var d = (today.Date - start.Date).Days;
        return d switch
        {
            0 => "today",
            1 => "yesterday",
            > 1 and < 7 => "on " + start.ToString("dddd", En),
            _ => "on " + start.ToString("ddd d MMM", En),
        };
    }

    /// <summary>What the shift was - its kind and its hours.</summary>
    public static string VisitLine(ApptFeedbackAskDto ask)
        => $"{(string.IsNullOrWhiteSpace(ask.KindName) ? "Shift" : ask.KindName)}, "
            + $"{SeriesRules.Clock(ask.Start)} to {SeriesRules.Clock(ask.End)}";

    /// <summary>What the client is told once it has gone - the manager line only when it applies.</summary>
    public static string Thanks(bool toManagers)
        => toManagers
            ? "Thank you for telling us. Your service manager will see this and follow it up."
            : "Thank you for telling us.";

    /// <summary>The client's own answer, echoed back - so a locked card still shows what they said.</summary>
    public static string Said(ApptVisitFeedbackDto given)
        => "You said: " + given.Words;

    /// <summary>
    /// When the request may already have been stored, the client is told it may have landed, so
    /// they do not send it a second time without looking.
    /// </summary>
    public static string NotSaved(Exception ex)
        => ex.MayHaveLanded()
            ? "It may have been sent. " + ex.ToClause() + " Look again in a moment."
            : ex.ToUserMessage();

    /// <summary>Just the given name - of the support worker being reviewed, who is not the logged-in
    /// user, so there is no cache of own names to lean on.</summary>
    private static string? FirstName(string? name)
        => string.IsNullOrWhiteSpace(name) ? null : name.Trim().Split(' ', 2)[0];

    /// <summary>
    /// Day and month names come from a fixed culture rather than the browser's, so the wording is
    /// the same on every device.
    /// </summary>
    private static readonly System.Globalization.CultureInfo En =
        System.Globalization.CultureInfo.GetCultureInfo("en-NZ");
}
