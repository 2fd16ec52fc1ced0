/*
 * Immutable records for a complaint invite and its attachment; ClientUserId and attachment Content
 * may be null.
 */
namespace Raldalio.Application.DTOs.Forms
{
    public sealed record InviteAttachmentDto(string FileName, long Bytes, byte[]? Content = null);

    public sealed record ComplaintInviteRequest(string Name, string Mobile, string Email, int? ClientUserId);
}
