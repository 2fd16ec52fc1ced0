#nullable enable

using System;
using EvtaRel.UI.Services.Connectivity;
using EvtaRel.UI.Services.Diagnostics;

namespace EvtaRel.UI.Settings;

/// <summary>
/// The words a held report's problem takes, on the settings page that answers what it has
/// and on the strip, by <see cref="HeldWorkAttention.Problem"/>. One set.
///
/// What the page says is the plainest statement of it anywhere in the client, so the strip says the
/// same words.
/// </summary>
public static class ProblemWords
{
    public const string NotSent = "Not sent";

    /// <summary>
    /// The reason and what it will do about it, for a problem that does not need anyone: Raldalio
    /// could not be reached, and it goes when it can. Returns <c>null</c> otherwise. The strip wants
    /// this fragment; the page wants it inside its own sentence.
    /// </summary>
    public static string? WhyNotSent(string? sendFailure, bool goes, bool awaitsSignIn) =>
        !goes ? null : sendFailure switch
        {
            nameof(ReportSendFailure.NotConnected) => GoesWhenRaldalioAnswers,
            nameof(ReportSendFailure.NoSession) when awaitsSignIn => GoesOnceYouSignIn,
            _ => null,
        };

    public const string GoesWhenRaldalioAnswers = "Raldalio could not be reached; it goes when Raldalio answers.";
    public const string GoesOnceYouSignIn = "It goes once you sign in.";

    /// <summary>Whether sending waits on a sign-in: Raldalio signed the user out, or the connection
    /// holds an ended session.</summary>
    public static bool AwaitsSignIn(IConnectionState? state) =>
        state != null && (state.Status == ConnectionStatus.SignedOutByRaldalio || state.HoldsEndedSession);

    /// <summary>Telling Raldalio to take this report now: the promise the strip's attention exists to
    /// act on.</summary>
    public const string SendNow = "Send now";

    public static string SendNowName(string reference) => "Send report " + reference + " now";

    /// <summary>Whether <see cref="SendNow"/> is offered: only while the report has not been
    /// reported, and only while it still goes.</summary>
    public static bool OffersSendNow(bool reported, bool goes) => !reported && goes;

    /// <summary>The sentence the attempt left. What did not go is one sentence, stated from what
    /// that answer said now. <paramref name="sendFailure"/>'s name is what "now" is; it is
    /// not quoted at the user.</summary>
    public static string AfterSendNow(string reference, bool sent, string? sendFailure, bool goes, bool awaitsSignIn)
    {
        // A send that worked wins over any failure name passed with it.
        if (sent)
            return "Report " + reference + " was sent. Raldalio has it now.";

        var why = WhyNotSent(sendFailure, goes, awaitsSignIn);
        if (why != null)
            return "Report " + reference + " was not sent. " + Sentence(why);

        // With no known reason, the wording depends only on whether the report still goes; the
        // failure name is never shown.
        return goes
            ? "Report " + reference + " was not sent. It is tried again by itself."
            : "Report " + reference + " was not sent.";
    }

    /// <summary>
    /// Capitalises the fragment for use as a sentence, for example "it goes once you sign in."
    /// becomes "It goes once you sign in."; an empty string comes back empty.
    /// </summary>
    private static string Sentence(string why) => why.Length == 0
        ? why
        : char.ToUpperInvariant(why[0]) + why.Substring(1);

    /// <summary>The not-sent line in its parts: when and where it was, the reference, and the
    /// reason when there is one.</summary>
    public static NotSentLine LineOf(string @when, string? @where, string reference, string? sendFailure, bool goes, bool awaitsSignIn)
    {
        // A blank where is left out, giving "when · reference REF" rather than an empty middle
        // part.
        var lead = string.IsNullOrWhiteSpace(@where)
            ? @when + " · reference "
            : @when + " · " + @where + " · reference ";
        var why = WhyNotSent(sendFailure, goes, awaitsSignIn);
        // The reason keeps its own " · " lead, so an empty tail joins with nothing extra.
        return new NotSentLine(lead, reference, why != null ? " · " + why : string.Empty);
    }
}
