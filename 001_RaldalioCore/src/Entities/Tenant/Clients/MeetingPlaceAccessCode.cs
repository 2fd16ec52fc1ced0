/*
 * One access code for a meeting place, with its kind (AccessCodeWords supplies the kind's label),
 * a note on where it is, the code held as EncryptedCode, a display order and audit stamps.
 */
using System;

namespace Raldalio.Core.Entities.Tenant.Clients;

public class MeetingPlaceAccessCode
{
    public int Id { get; set; }
    public int MeetingPlaceId { get; set; }
    public AccessCodeKind Kind { get; set; }
    public string? WhereItIs { get; set; }
    public string EncryptedCode { get; set; } = string.Empty;
    public int DisplayOrder { get; set; }
    public DateTime CreatedAt { get; set; }
    public int? CreatedByUserId { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedByUserId { get; set; }
}
