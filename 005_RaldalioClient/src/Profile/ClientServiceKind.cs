namespace Raldalio.Client.Profile;

/// <summary>What a service type says about itself, for the shared lifecycle rules (<see cref="ClientServicesRules.Kind"/>).</summary>
public sealed record ClientServiceKind(int Id, string Name, bool IsResidential, bool UsesFunding, bool AllowsClaims);
