/*
 * Describes a room at a site with its status and the client currently in it. The read shape adds
 * the resident's name, while the save request carries only the client id.
 */
using Raldalio.Core.Enums;

namespace Raldalio.Application.DTOs.Residential;

public class SiteRoomDto
{
    public int Id { get; set; }
    public int SiteId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public RoomStatus Status { get; set; }
    public int? CurrentResidentClientId { get; set; }
    public string? CurrentResidentName { get; set; }
    public DateTime CreatedAt { get; set; }
}

public class SaveSiteRoomRequest
{
    public int SiteId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Description { get; set; }
    public RoomStatus Status { get; set; }
    public int? CurrentResidentClientId { get; set; }
}
