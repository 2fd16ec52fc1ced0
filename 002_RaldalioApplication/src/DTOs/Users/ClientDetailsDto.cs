/*
 * Carries a client's number, which may be null when none is set.
 */
namespace Raldalio.Application.DTOs.Users;

public class ClientDetailsDto
{
    public string? ClientNumber { get; set; }
}
