namespace Raldalio.Application.DTOs.Screens;

/// <summary>
/// The request body for the people screen: a list of asks.
/// </summary>
public sealed class PeopleScreenRequest
{
    /// <summary>
    /// Starts empty rather than null, so a body without asks reads as no asks.
    /// </summary>
    public List<PeopleAskDto> Asks { get; set; } = new();
}
