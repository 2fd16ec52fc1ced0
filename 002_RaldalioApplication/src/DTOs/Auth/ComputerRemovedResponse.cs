/*
 * Reports the Id of a removed computer and when it was removed.
 */
namespace Raldalio.Application.DTOs.Auth;

public sealed record ComputerRemovedResponse(Guid Id, DateTime RemovedAt);
