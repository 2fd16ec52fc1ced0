/*
 * Groups the people tied to a site into residents, staff and contractors under an optional manager
 * name. Each person is a name with an optional room, start date and email.
 */
namespace Raldalio.Application.DTOs.Residential;

public class SitePeopleDto
{
    public string? ManagerName { get; set; }
    public List<SitePersonDto> Residents { get; set; } = [];
    public List<SitePersonDto> Staff { get; set; } = [];
    public List<SitePersonDto> Contractors { get; set; } = [];
}

public class SitePersonDto
{
    public int UserId { get; set; }
    public string Name { get; set; } = string.Empty;
    public string? Room { get; set; }
    public DateTime? Since { get; set; }
    public string? Email { get; set; }
}
