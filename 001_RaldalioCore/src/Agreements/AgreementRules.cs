using System;
using System.Collections.Generic;
using Raldalio.Core.Enums;
using Raldalio.Core.Time;

namespace Raldalio.Core.Agreements;

/// <summary>
/// The rules the agreement hub and its preview read, decided in one place.
/// </summary>
public static class AgreementRules
{
    /// <summary>
    /// How many signatures a plan needs before it can be finalised.
    /// </summary>
    public const int SigneesRequiredToFinalise = 2;

    /// <summary>
    /// 0 → "No signatures yet — 2 are required to finalise", 1 → "Signed by 1 of the 2 required", 3
    /// → "Signed by 3".
    /// </summary>
    public static string SigneeCount(int signees) => signees >= SigneesRequiredToFinalise
        ? $"Signed by {signees}"
        : signees == 0
            ? $"No signatures yet — {SigneesRequiredToFinalise} are required to finalise"
            : $"Signed by {signees} of the {SigneesRequiredToFinalise} required";

    /// <summary>
    /// What pressing Finalise does, listed as the hub and the dialog both read it. Where the linked assessment will
    /// finalise too, the list says so.
    /// </summary>
    public static IReadOnlyList<string> WhatFinalisingDoes(bool assessmentWillFinalise) => assessmentWillFinalise
        ? ["Stamps the signing date and computes the review due date.",
           "Freezes the rendered document, so a later change to a clause or to the renderer cannot alter how this agreement looks.",
           "FINALISES THE LINKED MYPLAN ASSESSMENT, which is in Reviewed. That is a change to a different record."]
        : ["Stamps the signing date and computes the review due date.",
           "Freezes the rendered document, so a later change to a clause or to the renderer cannot alter how this agreement looks."];

    /// <summary>
    /// How many days a hazard assessment's reviewed date is good for in a support plan.
    /// </summary>
    public const int HazardAssessmentMaxAgeDays = 30;

    /// <summary>
    /// What the document's state reads as, for the agreement hub.
    /// </summary>
    public static string StatusLabel(SaDocumentStatus status) => status switch
    {
        SaDocumentStatus.Draft => "Draft",
        SaDocumentStatus.Published => "Published",
        SaDocumentStatus.Signed => "Signed",
        _ => "Superseded",
    };

    /// <summary>
    /// Which version took a superseded document's place, and when that one was signed. Null where the document is
    /// not superseded or no successor is known.
    /// </summary>
    public static string? SupersededBy(SaDocumentStatus status, int? successorVersion, DateTime? successorSigned)
    {
        // A superseded document with no known successor version gives null, even if a signing date
        // is passed.
        if (status != SaDocumentStatus.Superseded || successorVersion == null)
            return null;
        // The successor's version prints without its date where it was never signed.
        return successorSigned == null
            ? $"by v{successorVersion.Value}"
            : $"by v{successorVersion.Value}, signed {Stamp(successorSigned.Value)}";
    }

    /// <summary>
    /// The status a document reads as: a migrated draft or published document is set aside and reads as Superseded.
    /// </summary>
    public static SaDocumentStatus ReadStatus(SaDocumentStatus status, int? templateId, int? legacyId) =>
        SetAside(status, templateId, legacyId) ? SaDocumentStatus.Superseded : status;

    /// <summary>
    /// Whether a document came over from the old system: it has a legacy id and no template.
    /// </summary>
    public static bool IsMigrated(int? templateId, int? legacyId) => templateId == null && legacyId != null;

    /// <summary>
    /// Whether a migrated document is set aside: one still in Draft or Published.
    /// </summary>
    public static bool SetAside(SaDocumentStatus status, int? templateId, int? legacyId) =>
        IsMigrated(templateId, legacyId) && (status == SaDocumentStatus.Draft || status == SaDocumentStatus.Published);

    /// <summary>
    /// Whether a document has a template and no picked objectives.
    /// </summary>
    public static bool MadeInPc3(int? templateId, string? pickedObjectiveIds) =>
        templateId != null && pickedObjectiveIds == null;

    /// <summary>
    /// When a document was sent, for the list, or that it was not sent.
    /// </summary>
    public static string SentLabel(DateTime? sentOn) => sentOn == null ? "Not sent" : Stamp(sentOn.Value);

    /// <summary>
    /// A recorded send is always "unverified": the mail leaves through the user's own client, which
    /// the app cannot see.
    /// </summary>
    public static string? SentSubLabel(DateTime? sentOn) => sentOn == null ? null : "unverified";

    public static string SendStateLabel(DateTime? sentOn) => sentOn == null ? "Signed, not sent" : "Sent, unverified";

    /// <summary>
    /// What pressing the hub's send action will do.
    /// </summary>
    public static IReadOnlyList<string> WhatTheSendDoes(string nascName) => new[]
    {
        "Exports the PDF and hands it to your mail client, addressed as above with the attachment on it. You still press send there.",
        "Stamps the agreement Sent, unverified — today's date and your name — and advances the service line's last plan submitted.",
        $"It stays on this list, marked as sent, and comes off the To do list. If the mail never went to {nascName}, put it back from the same bar.",
    };

    /// <summary>
    /// What pressing the hub's send action did.
    /// </summary>
    public static IReadOnlyList<string> WhatTheSendDid(string nascName, DateTime sentOn, string? by) => new[]
    {
        "The PDF was exported and handed to your mail client with the recipients, the subject and the message above.",
        $"The agreement was stamped Sent {Stamp(sentOn)} by {by}, and this client's service line now reads {Date(sentOn)} as its last plan submitted.",
        $"It came off the To do list and stays on this list, marked as sent. {nascName} has not confirmed anything, because Raldalio cannot see a mail leave.",
    };

    /// <summary>
    /// The signing date and the sender's name are each left out when null. An empty name is left
    /// out too.
    /// </summary>
    public static string SendBar(DateTime? sentOn, string nascName, string? by, DateTime? signedOn) => sentOn == null
        ? $"Signed{(signedOn == null ? string.Empty : " on " + Stamp(signedOn.Value))} and not yet with {nascName}. Sending exports the PDF, opens it in your mail client, and records the submission in the same press."
        : $"Sent to {nascName} on {Stamp(sentOn.Value)}{(by is { Length: > 0 } ? " by " + by : string.Empty)}, through their mail client. The app cannot confirm it left — if it did not, put it back and send again.";

    /// <summary>
    /// The template a migrated agreement reads as having followed, or that it followed none.
    /// </summary>
    public const string TemplateNone = "No template";

    public const string NeverSigned = "Never signed";

    /// <summary>
    /// Shown on a migrated draft that has to be generated again before it is published.
    /// </summary>
    public const string MadeInPc3Held = "This draft was made in the old system. Generate it again here before it is published.";

    public const string SetAsideLine = "It was never signed, so it was set aside. A new agreement takes its place.";

    /// <summary>
    /// Date only, no time. Stamp below adds the time and zone for audit text.
    /// </summary>
    public static string Date(DateTime value) => value.ToString("d MMM yy", NzCulture.Nz);

    /// <summary>
    /// Date, time and zone for the audit reads, built on NzStamp.
    /// </summary>
    public static string Stamp(DateTime value) => NzStamp.ToStamp(value, "d MMM yy");

    /// <summary>
    /// The date an agreement prints with, in its word form.
    /// </summary>
    public static string LongDate(DateTime value) => value.ToString("d MMMM yyyy", NzCulture.Nz);

    /// <summary>
    /// A dollar amount, with or without the cents.
    /// </summary>
    public static string Money(decimal value, bool whole = false) =>
        value.ToString(whole ? "C0" : "C2", NzCulture.Nz);
}
