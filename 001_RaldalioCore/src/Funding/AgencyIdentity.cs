/*
 * Defines an immutable agency record compared by value, whose IrdNumber may be null.
 */
namespace Raldalio.Core.Funding;

public sealed record AgencyIdentity(int Id, string Name, string? IrdNumber);
