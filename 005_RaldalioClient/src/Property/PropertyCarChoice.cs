using Raldalio.Application.DTOs.Property;

namespace Raldalio.Client.Property;

/// <summary>A car and the hours it is out.</summary>
public sealed record PropertyCarChoice(PropertyCarView View, PropertyCarRange Range, int? OfficeId);
