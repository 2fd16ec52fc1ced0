using Raldalio.Core.Enums;
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Application.DTOs.Forms;

public sealed record FormIssuableDto(int Id, string Ident, string Full, string Note);

// An existing form record a new invite may wrap (within the bound's scope), or a new one may be made.
public sealed class FormPersonChoiceDto
{
   public int Id {get; set;}
   /// <summary>
   /// Unlike Name, this has no default, so it stays null until it is set.
   /// </summary>
   public string Line {get; set;}
   public string Name { get; set; } = "";
}

// Material a person reads before signing, and one it issues back. Reading: is there a policy at all
// (HasFile/HasText), the newest version (Version), and what the record has confirmed it read against.
public sealed class FormPolicyDto
{
   public bool Chosen {get; set;}
   public int? Version {get; set;}
   public string? ApprovedBy {get; set;}
   public DateTime? ApprovedOn {get; set;}
   public bool HasFile {get; set;}
   public bool HasText {get; set;}
   public int? ReadVersion {get; set;}
   public string Title {get; set;} = "";
}

public sealed class FormPolicyFileDto
{
   public string FileName {get; set;} = "";
   public string ContentType {get; set;} = "";
   /// <summary>
   /// File contents as base64 text so the bytes can travel inside JSON; it takes 4 characters per 3
   /// bytes, so a 3000-byte file becomes 4000 characters.
   /// </summary>
   public string Base64 {get; set;} = "";
}

/// <summary>
/// Record with init-only members, so a row is fixed once built and two rows compare equal by value.
/// </summary>
public sealed record NewStaffRowDto
{
   public int InvitationId {get; init;}
   public int FormRecordId {get; init;}
   public string Name {get; init;} = "";
   /// <summary>
   /// This has no default, so it is null unless the initializer sets it, even though the type is
   /// not marked nullable.
   /// </summary>
   public string Position {get; init;}
   public string? Team {get; init;}
   public DateTime? StartsOn {get; init;}
   public string State {get; init;} = "";
   public DateTime? LastMovedAt {get; init;}
   public string? LastMovedBy {get; init;}
   public string Outstanding {get; init;} = "";
   public bool Ready {get; init;}
   public DateTime? CreatedAt {get; init;}
   public string? CreatedBy {get; init;}
   public bool CanSendAgain {get; init;}
   public bool CanRevoke {get; init;}
   public string? Email {get; init;}                        // decoded from WhenResolvedTo for the send-again dialog
   public string? Mobile {get; init;}
   public string? Documents {get; init;}                    // JSON array [{ProductId,Name}] of the form's online documents, for the "print" cell
   public bool IsTest {get; init;}                          // test invite (signature not legally binding)
}

/// <summary>
/// Only the first six values are required; leaving out the rest gives no attachments, documents or
/// induction, a non-test invite, and a link with no cut-off.
/// </summary>
public sealed record InviteRequest(string Name, string Mobile, string Email,
   int? RoleId, int? TeamId, DateTime? StartsOn,
   List<InviteAttachmentDto>? Attachments = null, EmploymentTermsRequest? Documents = null,
   bool IsTest = false,
   InductionRequest? Induction = null,                      // when set, the sign-in link lands in the induction thread (video/quiz) instead of the paper-form signing
   DateTime? LinkStopsAt = null);                          // cease access to the link at end of day, this local date (the employment didn't start); null = stays usable
