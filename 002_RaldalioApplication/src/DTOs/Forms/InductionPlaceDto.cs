/*
 * Positional record identifying an induction place by id, name and address.
 */
namespace Raldalio.Application.DTOs.Forms
{
    public sealed record InductionPlaceDto(int Id, string Name, string Address);
}
