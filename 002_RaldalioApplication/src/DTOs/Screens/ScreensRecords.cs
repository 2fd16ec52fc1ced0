namespace Raldalio.Application.DTOs.Screens;

public sealed class PeopleAskDto
{
}
