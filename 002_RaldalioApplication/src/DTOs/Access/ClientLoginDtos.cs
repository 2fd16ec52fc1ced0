using System.ComponentModel.DataAnnotations;
using Raldalio.Core.Access;

namespace Raldalio.Application.DTOs.Access;

public sealed class ClientFamilyLoginRequest
{
    public int? ContactId { get; set; }
    public string? FirstName { get; set; }
    public string? LastName { get; set; }
    public string? Email { get; set; }
    public string? Relationship { get; set; }
    /// <summary>
    /// The range covers every uint value, so this attribute never rejects a Ticks value; any limit
    /// on it has to be checked somewhere else.
    /// </summary>
    [Range(typeof(uint), "0", "4294967295")] public uint Ticks { get; set; }
}

public sealed class ClientContractorLoginRequest
{
    public int ContractorId { get; set; }
    /// <summary>
    /// This range spans all of uint, so it accepts every value that binds.
    /// </summary>
    [Range(typeof(uint), "0", "4294967295")] public uint Ticks { get; set; }
    /// A rep of the agency may add their own hours to a session with this login.
    public bool AddsOwnHours { get; set; }
}

public sealed class ClientLoginTicksRequest
{
    /// <summary>
    /// This range spans all of uint, so it accepts every value that binds.
    /// </summary>
    [Range(typeof(uint), "0", "4294967295")] public uint Ticks { get; set; }
    /// A rep of the agency may add their own hours to a session with this login.
    public bool AddsOwnHours { get; set; }
}

public sealed class ClientLoginRowDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
    public int PersonId { get; set; }
    public Raldalio.Core.People.ClientLoginKind Kind { get; set; }
    public string KindLabel { get; set; } = "";
    public uint Ticks { get; set; }
    public List<string> TickLabels { get; set; } = new();
    public bool On { get; set; }
    public bool Suspended { get; set; }
    public string? Username { get; set; }
    public string? LastSent { get; set; }
    public string? AccountState { get; set; }
    public string? InvitationLine { get; set; }
    public bool IsClient { get; set; }
    /// Whether the agency's rep may add their own hours to a session with this login.
    public bool AddsOwnHours { get; set; }
    /// How a family member is connected to the client.
    public string? Relationship { get; set; }
    public DateTime CreatedAt { get; set; }
}

public sealed class ClientLoginMadeDto
{
    public ClientLoginsDto Logins { get; set; } = new();

    /// <summary>
    /// This is fixed wording for people to read. A change here changes what they are told, not how
    /// long the code lasts.
    /// </summary>
    public const string CodeNote = "They choose their own password with it. It lasts as long as any reset code; when it runs out, they can use Forgot password on the sign-in screen for another.";

    /// <summary>
    /// The seven days here are only words. Keep them in step with the real invitation lifetime.
    /// </summary>
    public const string InvitedNote = "They set up their own account with the code, choosing their own sign-in name and password. It works for 7 days; their Logins show whether they have done it, and can send it again.";
    public string? Username { get; set; }
    public string? CodeSays { get; set; }
    public bool AlreadySignsIn { get; set; }
}

public sealed class ClientLoginShareRequest
{
    /// <summary>
    /// This range spans all of uint, so it accepts every value that binds.
    /// </summary>
    [Range(typeof(uint), "0", "4294967295")] public uint Ticks { get; set; }
}

/// Where the person's invitation to set up their own account stands, and what there is to say to them.
public sealed class InvitationStateDto
{
    /// <summary>
    /// A new instance reads as not invited until State is set.
    /// </summary>
    public string State { get; set; } = "NotInvited";
    public string Line { get; set; } = string.Empty;
    public string? LastSent { get; set; }
    public string? AccountEmail { get; set; }
    public string? AccountMobile { get; set; }
    public string? SignInName { get; set; }
    public bool CanInvite { get; set; }
    public bool HasEmail { get; set; }
    public bool HasMobile { get; set; }
    public string? PersonalEmail { get; set; }
    public bool WorkPhones { get; set; }
    /// A code left in hand for a worker's phone: whether one has been made yet, and whether it is live.
    public PhonePreparationStateDto? Preparation { get; set; }
    public bool CanPrepare { get; set; }
    public AppTicks Apps { get; set; } = AppTicks.None;
    /// <summary>
    /// Each new instance takes its defaults from NewStaffSettings.Seed when it is built.
    /// </summary>
    public AppTicks DefaultApps { get; set; } = NewStaffSettings.Seed.Apps;
}

/// How the code is to reach the person.
public sealed record SendInvitationRequest(string Channel, AppTicks? Apps = null);

/// Sent is what went out; Says is the answer to give them otherwise, HandCode the code in it.
public sealed record SendInvitationResultDto(bool Sent, string Says, string? HandCode = null);

public sealed record PhonePreparationStateDto(
    string State, string Line, DateTime ExpiresAt, string? TakenBy = null);

/// What the code is and where it will reach; what to say instead, and why, when nothing was made.
public sealed record PreparePhoneResultDto(
    bool Made, string Says, string? Code = null, string? QrText = null,
    DateTime? ExpiresAt = null, string? KeyGoesTo = null);

/// <summary>
/// WorkDomains is a list here, but the update request carries it as a single string.
/// </summary>
public sealed record NewStaffSettingsDto(
    AppTicks Apps, bool WorkPhones, IReadOnlyList<string> WorkDomains);

/// <summary>
/// Every field is optional, so a request can set any subset of the settings.
/// </summary>
public sealed record UpdateNewStaffSettingsRequest(
    AppTicks? Apps = null, bool? WorkPhones = null, string? WorkDomains = null);
