using System;
using Raldalio.Application.DTOs.Access;

namespace EvtaRel.UI.Admin;

/// <summary>
/// The words of preparing somebody's work phone.
/// </summary>
public static class WorkPhonePrepareWords
{
    /// <summary>The title of the prepare dialog.</summary>
    public const string Title = "Prepare a work phone";

    /// <summary>What the code is called aloud, when somebody spells it out.</summary>
    public const string QrName = "QR code that prepares a work phone";

    /// <summary>The last line: the code cannot come back.</summary>
    public const string DoneLine = "Done hides the code. It cannot be shown again: make a new one if the phone was not prepared.";

    /// <summary>
    /// The note for a phone handed on from someone else: signing out does not free it.
    /// </summary>
    public const string HandedOnLine = "A phone handed on from someone else needs Settings › Remove this phone on it first. Signing out is not enough: the phone still opens for the person who had it.";

    /// <summary>The Cancel note.</summary>
    public const string MissingLine = "If a prepared phone goes missing before they have it, Cancel this phone, and it opens to nothing.";

    /// <summary>The answer a cancel leaves in the dialog.</summary>
    public const string Cancelled = "The prepared phone was cancelled. It no longer opens to their set-up.";

    /// <summary>
    /// The chip on this person's phone set-up field.
    /// </summary>
    public static string? Chip(PhonePreparationStateDto? preparation, string firstName) => preparation?.State switch
    {
        null => null,
        "WaitingForPerson" => $"Phone prepared: waiting for {firstName}",
        "WaitingForPhone" => "Waiting for the phone",
        _ => "Prepared",
    };

    /// <summary>A summary that says nothing is prepared.</summary>
    public static string NoneLine(string firstName) => $"No work phone is prepared for {firstName}.";

    /// <summary>How somebody at the pharmacy hands a prepared phone on.</summary>
    public static string HowTo(string firstName) =>
        "Open Raldalio on the work phone and tap Scan the code, or type it in. "
        + $"{firstName} does not need to be there.";

    /// <summary>Where the activation key goes, when there is somewhere for it to go.</summary>
    public static string? KeyLine(string keyGoesTo, string firstName)
    {
        // An empty string counts as nowhere to send the key, the same as no destination, so the
        // caller gets null rather than a line with a blank address.
        var destination = keyGoesTo is { Length: > 0 } ? keyGoesTo : null;

        // Null tells the dialog to leave the key line out entirely; otherwise the line names the
        // destination and ties delivery to the moment the person picks the phone up.
        return destination is null ? null : $"The activation key goes to {destination}, when {firstName} picks the phone up.";
    }

    /// <summary>How long the prepared phone's code works.</summary>
    public static string WorksLine(DateTime expiresUtc) =>
        "Works once, until " + PhoneSetupCodeWords.Stamp(expiresUtc) + ".";

    /// <summary>The caption under the code.</summary>
    public static string Caption(string firstName) =>
        "Preparing a phone switches the phone app on for " + firstName
        + ". It makes no account and keeps nothing of theirs: the phone opens only to their set-up until they pick it up. Their record needs a personal email for the activation key.";
}
