/*
 * Two parallel sets of tier shapes, one for note tiers and one for approval tiers. Each set has
 * the same three parts: a read model that pairs the tiers with the positions they cover, a draft
 * per tier, and an assignment that ties a role to a tier. An update request sends the drafts and
 * the assignments together. Because both are in the same request, an assignment can point at a
 * draft in that request.
 */
using System.Collections.Generic;

namespace Raldalio.Application.DTOs.Roles;

public class NoteTierDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Rank { get; set; }
    public int Notes { get; set; }
}

public class NoteTierPositionDto
{
    public int RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public string AuthorityLevel { get; set; } = string.Empty;
    public int AuthorityOrder { get; set; }
    public int People { get; set; }
    /// <summary>
    /// Not nullable here, unlike NoteTierAssignment.NoteTierId, so in the read model every listed
    /// position carries a tier id.
    /// </summary>
    public int NoteTierId { get; set; }
}

public class NoteTiersDto
{
    public List<NoteTierDto> Tiers { get; set; } = new();
    public List<NoteTierPositionDto> Positions { get; set; } = new();
}

public class NoteTierDraft
{
    /// <summary>
    /// Nullable, so a draft may have no stored id. DraftKey is the other handle for it.
    /// </summary>
    public int? Id { get; set; }
    public string? DraftKey { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class NoteTierAssignment
{
    public int RoleId { get; set; }
    /// <summary>
    /// An assignment names its tier by this id, or by a DraftKey that matches a NoteTierDraft sent
    /// in the same request.
    /// </summary>
    public int? NoteTierId { get; set; }
    public string? DraftKey { get; set; }
}

public class UpdateNoteTiersRequest
{
    public List<NoteTierDraft> Tiers { get; set; } = new();
    public List<NoteTierAssignment> Assignments { get; set; } = new();
}

public class ApprovalTierDto
{
    public int Id { get; set; }
    public string Name { get; set; } = string.Empty;
    public int Rank { get; set; }
    public int Steps { get; set; }
}

public class ApprovalTierPositionDto
{
    public int RoleId { get; set; }
    public string RoleName { get; set; } = string.Empty;
    public string AuthorityLevel { get; set; } = string.Empty;
    public int AuthorityOrder { get; set; }
    public int People { get; set; }
    /// <summary>
    /// Not nullable in the read model, whereas ApprovalTierAssignment.ApprovalTierId may be null.
    /// </summary>
    public int ApprovalTierId { get; set; }
}

public class ApprovalTiersDto
{
    public List<ApprovalTierDto> Tiers { get; set; } = new();
    public List<ApprovalTierPositionDto> Positions { get; set; } = new();
}

public class ApprovalTierDraft
{
    public int? Id { get; set; }
    public string? DraftKey { get; set; }
    public string Name { get; set; } = string.Empty;
}

public class ApprovalTierAssignment
{
    public int RoleId { get; set; }
    /// <summary>
    /// Names the tier by id, or, when null, can name it by the DraftKey of an ApprovalTierDraft in
    /// the same request.
    /// </summary>
    public int? ApprovalTierId { get; set; }
    public string? DraftKey { get; set; }
}

public class UpdateApprovalTiersRequest
{
    public List<ApprovalTierDraft> Tiers { get; set; } = new();
    public List<ApprovalTierAssignment> Assignments { get; set; } = new();
}
