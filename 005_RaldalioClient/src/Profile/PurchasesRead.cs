namespace Raldalio.Client.Profile;

/// <summary>How a service's permitted purchases read on the funding card.</summary>
public sealed record PurchasesRead(string Value, bool Unset, bool Fixed, bool Editable);
