namespace Raldalio.Client.Import;

/// <summary>A service type that a service authorisation line can be matched to, by its
/// <see cref="Code"/> where it has one and otherwise by its name.</summary>
public record AuthorisationServiceType(int Id, string Name, string? Code);
