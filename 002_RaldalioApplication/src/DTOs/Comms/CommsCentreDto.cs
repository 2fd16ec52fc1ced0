using System;
using System.Collections.Generic;
using Raldalio.Core.Comms;

namespace Raldalio.Application.DTOs.Comms;

/// <summary>Everything the Communications screen opens with.</summary>
public sealed class CommsCentreDto
{
    /// <summary>
    /// Both are created up front, so the screen never meets a null viewer or sending block.
    /// </summary>
    public CommsViewerDto Viewer { get; set; } = new();
    public CommsSendingDto Sending { get; set; } = new();

    /// <summary>
    /// These counts are plain values filled in by whoever builds the object. Nothing here derives
    /// them from one another.
    /// </summary>
    public int SendCount { get; set; }
    /// <summary>When sending began.</summary>
    public DateTime? FirstSentAt { get; set; }

    public int UndeliverableCount { get; set; }
    public int LetterCount { get; set; }
    public int GroupCount { get; set; }
    public int MyBroadcastsShowing { get; set; }
}

/// <summary>What this person's account allows — it trims the screen before they touch anything.</summary>
public sealed class CommsViewerDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = "";

    public bool CanMerge { get; set; }
    public bool CanWriteLetters { get; set; }
    public bool CanLetterhead { get; set; }

    public bool CanBroadcastTeams { get; set; }
    public bool CanBroadcastEveryone { get; set; }
    public bool CanSeeSent { get; set; }
    public bool CanShareGroups { get; set; }
}

/// <summary>Whether the service can send, said plainly so nobody writes and then wonders.</summary>
public sealed class CommsSendingDto
{
    public bool EmailOn { get; set; }
    public bool TextOn { get; set; }

    public string? EmailNote { get; set; }
    public string? TextNote { get; set; }

    public string? FromAddress { get; set; }
    public bool NoReply { get; set; }
}

public sealed class CommsWriteResultDto
{
    /// <summary>
    /// Same rule as the login result: Ok is true exactly when Problem is null, so an empty problem
    /// string still counts as refused.
    /// </summary>
    public bool Ok => Problem is null;
    public string? Problem { get; set; }

    /// <summary>The id of what was just saved (a group being shared, say) — so the screen can refresh it.</summary>
    public int? Id { get; set; }

    /// <summary>
    /// Done() with no argument leaves Id null and Ok true.
    /// </summary>
    public static CommsWriteResultDto Done(int? id = null) => new() { Id = id };
    public static CommsWriteResultDto Refused(string problem) => new() { Problem = problem };
}

// ========================================================================================
// People
// ========================================================================================

/// <summary>
/// One person it is safe to send to, with their merge fields already worked out.
/// </summary>
public sealed class CommsPersonDto
{
    /// <summary>What the screen keeps for them between pages — never shown.</summary>
    public string Key { get; set; } = "";

    /// <summary>
    /// PersonId is always present. ContactId and PrimaryContactId are nullable, so a row can
    /// describe a person with no contact.
    /// </summary>
    public CommsRecipientKind Kind { get; set; }
    public int PersonId { get; set; }
    public int? ContactId { get; set; }
    public string? ClientName { get; set; }

    public string Name { get; set; } = "";

    public string Role { get; set; } = "";
    public string Type { get; set; } = "";

    public string? Team { get; set; }
    public string? ServiceType { get; set; }
    public string? Status { get; set; }
    public string? Office { get; set; }

    public string? Funder { get; set; }
    public string? Purchases { get; set; }

    public string? Suburb { get; set; }
    public string? City { get; set; }
    public string? Region { get; set; }
    public string? District { get; set; }

    public string? Gender { get; set; }
    /// <summary>
    /// Both lists start empty rather than null, so callers can add to them or loop over them
    /// straight away.
    /// </summary>
    public List<string> Ethnicities { get; set; } = new();
    public List<string> EthnicGroups { get; set; } = new();

    public int? Age { get; set; }

    public string? Languages { get; set; }

    /// <summary>"Parent", "Whānau" — empty for a person.</summary>
    public string? Relationship { get; set; }

    public bool IsPrimaryContact { get; set; }

    public string? Email { get; set; }
    /// <summary>Whose address it is, and the relationship.</summary>
    public string? EmailOf { get; set; }

    public string? Mobile { get; set; }
    /// <summary>
    /// These flags are separate from whether Email or Mobile hold a value. Having an address does
    /// not mean the person accepts that channel.
    /// </summary>
    public bool DeclinesEmail { get; set; }
    public bool DeclinesText { get; set; }

    public int? PrimaryContactId { get; set; }

    /// <summary>
    /// The three AlsoTo fields are independent nullables. Any one may be set without the others.
    /// </summary>
    public string? AlsoToEmail { get; set; }
    public string? AlsoToName { get; set; }
    public string? AlsoToOf { get; set; }

    /// <summary>The same rows as plain lookups — the screen builds previews from these.</summary>
    public MergePerson Merge { get; set; } = new("", "", "", "", "", "", "");
}

// ========================================================================================
// Sending a letter to Outlook — for devices with no server mail
// ========================================================================================

/// <summary>
/// One letter to hand over — the copies already filled in, ready to leave as drafts for someone to send themselves.
/// </summary>
public sealed class CommsOutlookCopiesDto
{
    /// <summary>
    /// SendId is an int, so it reads 0 when not set. Problem is null unless something went wrong.
    /// </summary>
    public int SendId { get; set; }
    public string? Problem { get; set; }
    public List<CommsOutlookCopyDto> Copies { get; set; } = new();

    /// <summary>The pictures that live in the letter's body.</summary>
    public List<CommsOutlookFileDto> Inline { get; set; } = new();

    public List<CommsOutlookFileDto> Attachments { get; set; } = new();
}

/// <summary>What the browser reports back about what it did with a letter — one call for the whole batch.</summary>
public sealed class CommsOutlookResultRequest
{
    /// <summary>
    /// One report covers the whole batch, so Sent and Problem apply to every copy at once.
    /// </summary>
    public bool Sent { get; set; }
    public string? From { get; set; }
    public string? Problem { get; set; }
}

// ========================================================================================
// Testing a letter — without sending it for real
// ========================================================================================

public sealed class TestCommsRequest
{
    /// <summary>
    /// The person is named by Key, the string kept between pages, not by a numeric id.
    /// </summary>
    public string Key { get; set; } = "";
    public int LetterId { get; set; }
}

public sealed class CommsTestResultDto
{
    public string? Problem { get; set; }

    public string? To { get; set; }
}

public sealed class CommsOptOutRequest
{
    public string Key { get; set; } = "";
    public CommsChannel Channel { get; set; }

    /// <summary>False takes the mark off instead of putting it on.</summary>
    public bool Declines { get; set; }
}

// ========================================================================================
// Groups
// ========================================================================================

public sealed class CommsGroupRangeDto
{
    /// <summary>
    /// Each end is nullable on its own, so a range may have only a From, only a To, or neither.
    /// </summary>
    public string? From { get; set; }
    public string? To { get; set; }
}


public sealed class CommsGroupDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public CommsGroupKind Kind { get; set; }
    public bool IsShared { get; set; }
    public bool IsMine { get; set; }
    public bool CanChange { get; set; }
    public string MadeBy { get; set; } = "";
    public DateTime ChangedAt { get; set; }

    public List<CommsGroupPersonDto> Added { get; set; } = new();
    public List<CommsGroupPersonDto> LeftOut { get; set; } = new();

    public CommsGroupFilterDto? Filter { get; set; }

    /// <summary>
    /// Members is stored beside Added and LeftOut and is not worked out from them here.
    /// </summary>
    public int Members { get; set; }

    public CommsGroupRulesDto? Rules { get; set; }
}

/// <summary>
/// One person named in a group.
/// </summary>
public sealed class CommsGroupPersonDto
{
    public int PersonId { get; set; }
    public int ContactId { get; set; }
}

/// <summary>
/// A group's rules, saved with the list and put back exactly as it was left.
/// </summary>
public sealed class CommsGroupRulesDto
{
    /// <summary>"all" or "any".</summary>
    public string Match { get; set; } = "all";

    public List<CommsGroupRuleDto> Rules { get; set; } = new();

    /// <summary>
    /// Family defaults to "none", the same way Match defaults to "all".
    /// </summary>
    public string Family { get; set; } = "none";
}

public sealed class CommsGroupRuleDto
{
    public string Field { get; set; } = "";
    /// <summary>
    /// Op defaults to "is". Min and Max are nullable, so a rule may bound one side, both, or
    /// neither.
    /// </summary>
    public string Op { get; set; } = "is";
    public List<string> Values { get; set; } = new();

    public int? Min { get; set; }
    public int? Max { get; set; }
}

/// <summary>Saving a new group — pick the people and give it a name.</summary>
public sealed class NewCommsGroupRequest
{
    public string Name { get; set; } = "";
    public CommsGroupKind Kind { get; set; }
    /// <summary>
    /// Keys and LeftOutKeys are separate lists. Nothing here stops one key from appearing in both.
    /// </summary>
    public List<string> Keys { get; set; } = new();

    /// <summary>People named but then turned off, so they aren't added back when the rule finds them again.</summary>
    public List<string> LeftOutKeys { get; set; } = new();

    /// <summary>
    /// Rules and Filter are both optional. A group saved with neither has only its named keys.
    /// </summary>
    public CommsGroupRulesDto? Rules { get; set; }


    /// <summary>A shared group is visible to anyone with access; a personal one only to whoever made it.</summary>
    public bool IsShared { get; set; }

    public CommsGroupFilterDto? Filter { get; set; }
}

/// <summary>How many of the group's people are still there to send to.</summary>
public sealed class CommsGroupPeopleDto
{
    public int GroupId { get; set; }
    public List<string> Keys { get; set; } = new();

    /// <summary>
    /// These counts are plain values set alongside Keys. The two broadcast counts are nullable, so
    /// they may be absent altogether.
    /// </summary>
    public int Left { get; set; }

    public int NotOnYourList { get; set; }

    public int? BroadcastReach { get; set; }

    public int? BroadcastOutside { get; set; }
}

// ========================================================================================
// Setup — from where the letter goes
// ========================================================================================

/// <summary>
/// Everything needed to make sending work.
/// </summary>
public sealed class CommsSetupDto
{
    public string OrganisationName { get; set; } = "";

    public string? FromName { get; set; }
    public string? FromAddress { get; set; }
    /// <summary>
    /// Replies is non-nullable here, so the setup always reports a reply choice. The save request
    /// below uses a nullable one instead.
    /// </summary>
    public CommsReplies Replies { get; set; }
    public bool FromVerified { get; set; }

    public bool TextAccountSaved { get; set; }
    /// <summary>
    /// TextAccountSaved and TextAccountHint are separate fields. The hint may be null even when an
    /// account is saved.
    /// </summary>
    public string? TextAccountHint { get; set; }

    public bool EmailServerOn { get; set; }
    public bool TextServerOn { get; set; }
    public string? EmailServerNote { get; set; }
    public string? TextServerNote { get; set; }

    /// <summary>
    /// NoReplyNotice defaults to "" rather than null.
    /// </summary>
    public string NoReplyNotice { get; set; } = "";

    /// <summary>Administrators manage sender domains — the rest just see where things stand.</summary>
    public bool CanManageDomains { get; set; }
    public string? DomainsNote { get; set; }

    public List<CommsDomainDto> Domains { get; set; } = new();

    public bool Demo { get; set; }
}

public sealed class CommsDomainDto
{
    public string Domain { get; set; } = "";
    /// <summary>
    /// Status is the enum value, and StatusWords holds its wording separately. Both must be set for
    /// the screen to agree with itself.
    /// </summary>
    public CommsDomainStatus Status { get; set; }
    public string StatusWords { get; set; } = "";
    public List<CommsDnsRecordDto> Records { get; set; } = new();
    public DateTime? CheckedAt { get; set; }
    public DateTime? VerifiedAt { get; set; }
}

public sealed class SaveCommsSenderRequest
{
    public string? FromName { get; set; }
    public string? FromAddress { get; set; }

    /// <summary>Where the replies go — left alone when Null.</summary>
    public CommsReplies? Replies { get; set; }

}

public sealed class CommsDomainRequest
{
    public string Domain { get; set; } = "";
}

public sealed class SaveCommsTextAccountRequest
{
    /// <summary>
    /// Both are nullable. Clear is a separate flag, so a request can carry neither key and still
    /// ask for the account to be cleared.
    /// </summary>
    public string? ApiKey { get; set; }
    public string? ApiSecret { get; set; }

    public bool Clear { get; set; }
}

public sealed class CommsSetupResultDto
{
    /// <summary>
    /// Problem and Setup are both nullable. Nothing here forbids both being set, or neither.
    /// </summary>
    public string? Problem { get; set; }
    public CommsSetupDto? Setup { get; set; }
}

/// <summary>
/// One reply to a message.
/// </summary>
public sealed class CommsReplyDto
{
    public string Content { get; set; } = "";
    public DateTime At { get; set; }
}

public sealed class CommsSendResultDto
{
    public string? Reference { get; set; }

    public string? Problem { get; set; }

    public int? SendId { get; set; }

    /// <summary>
    /// Each outcome has its own count. ScheduledFor is nullable, so a send that is not scheduled
    /// leaves it null.
    /// </summary>
    public int Queued { get; set; }

    public int Sent { get; set; }

    public int LeftOut { get; set; }

    public int Failed { get; set; }

    public string? Waiting { get; set; }

    public int Shared { get; set; }

    public int Stopped { get; set; }


    public DateTime? ScheduledFor { get; set; }
}

// ========================================================================================
// Attachments (pictures and documents)
// ========================================================================================

public sealed class CommsFileUploadResultDto
{
    public string? Problem { get; set; }
    public CommsFileDto? File { get; set; }
}

// ========================================================================================
// Letters — as they are kept
// ========================================================================================

/// <summary>
/// A letter as it is kept.
/// </summary>
public sealed class CommsLetterDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public CommsChannel Channel { get; set; }
    public string? Subject { get; set; }
    public string Body { get; set; } = "";
    public string? Owner { get; set; }

    public bool IsMine { get; set; }
    public bool IsShared { get; set; }

    /// <summary>Pictures in the letter and documents attached.</summary>
    public List<CommsFileDto> Images { get; set; } = new();
    public List<CommsFileDto> Attachments { get; set; } = new();

    /// <summary>The letterhead and signature settings the letter was saved with.</summary>
    public bool Letterhead { get; set; }
    public bool Signature { get; set; }

    public int Uses { get; set; }
    public DateTime SavedAt { get; set; }
    public string SavedBy { get; set; } = "";
}

public sealed class SaveCommsLetterRequest
{
    /// <summary>
    /// A null Id marks a letter not yet saved. CopyOf, also nullable, names a letter to start from.
    /// </summary>
    public int? Id { get; set; }

    public string Name { get; set; } = "";
    /// <summary>
    /// Channel defaults to Email when the request does not set it.
    /// </summary>
    public CommsChannel Channel { get; set; } = CommsChannel.Email;

    public string? Subject { get; set; }

    public string Body { get; set; } = "";

    public bool Letterhead { get; set; }
    public bool Signature { get; set; }

    /// <summary>
    /// AttachmentIds starts as an empty list, so a request with no attachments still has a list to
    /// read.
    /// </summary>
    public List<int> AttachmentIds { get; set; } = new();

    /// <summary>Null: keep where it was.</summary>
    public bool? IsShared { get; set; }

    public int? CopyOf { get; set; }
}

public sealed class CommsLetterAssistRequest
{
    /// <summary>
    /// Channel defaults to Email here too.
    /// </summary>
    public CommsChannel Channel { get; set; } = CommsChannel.Email;

    public string? Subject { get; set; }
    public string? Body { get; set; }

    public CommsAssistMode Mode { get; set; }
    public string? Instruction { get; set; }

    public bool Signature { get; set; }

    /// <summary>
    /// Previous and PreviousSubject are nullable and may be left out.
    /// </summary>
    public string? Previous { get; set; }
    public string? PreviousSubject { get; set; }
}

public sealed class CommsLetterAssistResultDto
{
    public string Body { get; set; } = "";

    public string? Subject { get; set; }

    public string? Note { get; set; }

    public string? Problem { get; set; }
}

public sealed class CommsLetterheadDto
{
    public LetterheadLayout Layout { get; set; }
    /// <summary>
    /// Accent defaults to a "#rrggbb" hex colour string.
    /// </summary>
    public string Accent { get; set; } = "#0f5c63";

    public string? OrganisationName { get; set; }
    public string? Address { get; set; }
    public string? Phone { get; set; }
    public string? Email { get; set; }
    public string? Website { get; set; }
    public string? Footer { get; set; }

    /// <summary>
    /// LogoFileId is nullable, so a letterhead may have no logo.
    /// </summary>
    public int? LogoFileId { get; set; }

    public DateTime? SavedAt { get; set; }
    public string? SavedBy { get; set; }
}

public sealed class CommsPrintLetterheadDto
{
    public CommsLetterheadDto Head { get; set; } = new();

    public string? LogoContentType { get; set; }
    /// <summary>
    /// The logo travels as base64 text, with its content type kept beside it. The two are set
    /// together or not at all.
    /// </summary>
    public string? LogoBase64 { get; set; }
}

// ========================================================================================
// Sent items
// ========================================================================================

/// <summary>
/// One send, with where everything went.
/// </summary>
public sealed class CommsSendRowDto
{
    public int Id { get; set; }
    public string Reference { get; set; } = "";
    public int LetterId { get; set; }
    public string LetterName { get; set; } = "";
    public CommsChannel Channel { get; set; }
    /// <summary>
    /// Each delivery state has its own count, filled in by whoever builds the row. Nothing here
    /// checks that they add up to People.
    /// </summary>
    public int People { get; set; }

    public int Delivered { get; set; }
    public int Sent { get; set; }

    public int Sending { get; set; }
    public int Shared { get; set; }
    public int Stopped { get; set; }

    public int NotDelivered { get; set; }
    public int LeftOut { get; set; }

    public DateTime SentAt { get; set; }
    public string SentBy { get; set; } = "";

    /// <summary>When sending began; null for a send still booked ahead.</summary>
    public DateTime? StartedAt => SentAt == default ? null : SentAt;
    /// <summary>Whether every message has left: nothing is still sending.</summary>
    public bool Finished => Sending == 0;
    /// <summary>The messages that did not arrive.</summary>
    public int Failed => NotDelivered;

    public int Replies { get; set; }

    /// <summary>
    /// All three are nullable and stay null for a send that was neither scheduled nor stopped.
    /// </summary>
    public DateTime? ScheduledFor { get; set; }
    public DateTime? StoppedAt { get; set; }
    public string? StoppedBy { get; set; }
    public bool CanStop { get; set; }
}

/// <summary>
/// The people one letter went to, with what it said.
/// </summary>
public sealed class CommsSendDetailDto
{
    public CommsSendRowDto Send { get; set; } = new();

    public string Body { get; set; } = "";

    public List<CommsFileDto> Attachments { get; set; } = new();

    public string? Subject { get; set; }
    public bool Letterhead { get; set; }
    public bool Signature { get; set; }

    /// <summary>Over the listing limit — named as not shown rather than left out.</summary>
    public int NotShown { get; set; }
    public List<CommsRecipientDto> Recipients { get; set; } = new();
}

/// <summary>One address one letter went to — which person it served, and where it stands.</summary>
public sealed class CommsRecipientDto
{
    public int MessageId { get; set; }

    public CommsRecipientKind Kind { get; set; }
    public string Name { get; set; } = "";
    public string? ToAddress { get; set; }

    public CommsMessageStatus Status { get; set; }
    public DateTime StatusAt { get; set; }
    public string? Problem { get; set; }

    public List<CommsReplyDto> Replies { get; set; } = new();

    /// <summary>"Father", "Whānau" — empty for a person.</summary>
    public string Relationship { get; set; } = "";

    /// <summary>
    /// ProfileUserId is a non-nullable int, so it reads 0 when not set.
    /// </summary>
    public int ProfileUserId { get; set; }
}
