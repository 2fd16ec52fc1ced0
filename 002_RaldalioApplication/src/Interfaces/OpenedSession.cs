using Raldalio.Core.Entities.Master;

namespace Raldalio.Application.Interfaces;

/// <summary>A newly issued session and its one-time raw cookie value.</summary>
public sealed record OpenedSession(UserSession Session, Guid Token);
