namespace Raldalio.Application.DTOs.Services;

/// <summary>Why: the people a query may see, and whether those no longer active are among them.</summary>
public sealed record ClientScope(IReadOnlyCollection<int> ClientIds, bool IncludeInactivated);
