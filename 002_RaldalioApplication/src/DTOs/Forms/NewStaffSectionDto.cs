namespace Raldalio.Application.DTOs.Forms;

/// <summary>What the handwriting said under one heading.</summary>
public sealed record NewStaffSectionDto(
    string Title,
    string State,
    string Tone,
    string Right,
    List<NewStaffFieldDto> Fields,
    string Foot);
