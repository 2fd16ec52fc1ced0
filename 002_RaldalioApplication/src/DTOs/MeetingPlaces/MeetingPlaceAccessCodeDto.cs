using Raldalio.Core.Entities.Tenant.Clients;

namespace Raldalio.Application.DTOs.MeetingPlaces;

/// <summary>
/// A place's lock or code as listed — the kind and where it is; the code itself is not
/// carried here.
/// </summary>
public class MeetingPlaceAccessCodeDto
{
    public int Id { get; set; }
    public AccessCodeKind Kind { get; set; }
    /// <summary>
    /// The label comes as text beside the enum, so the screen draws it without mapping the kind
    /// itself.
    /// </summary>
    public string KindLabel { get; set; } = string.Empty;
    public string? WhereItIs { get; set; }
}

/// <summary>Set whole: every code the place has, each one either new (no Id) or kept.</summary>
public class SaveAccessCodesRequest
{
    /// <summary>
    /// An existing code left out of this list is not among the codes the place has once it is
    /// saved.
    /// </summary>
    public List<AccessCodeInput> Codes { get; set; } = new();
}

/// <summary>One line of a place's locks and codes on save; a new one carries no Id.</summary>
public class AccessCodeInput
{
    /// <summary>
    /// Null marks a new code; a value marks an existing one kept.
    /// </summary>
    public int? Id { get; set; }
    public AccessCodeKind Kind { get; set; }
    /// <summary>
    /// The only shape here that carries the code on the way in; MeetingPlaceAccessCodeDto never
    /// sends it back out.
    /// </summary>
    public string? Code { get; set; }
    public string? WhereItIs { get; set; }
}

/// <summary>
/// A place's code as revealed on its own read — a different class from <see cref="MeetingPlaceDto"/>,
/// which never carries the code.
/// </summary>
public class RevealedAccessCodeDto
{
    public int Id { get; set; }
    /// <summary>
    /// Returned only from its own read, so the code stays out of every listing.
    /// </summary>
    public string Code { get; set; } = string.Empty;
}
