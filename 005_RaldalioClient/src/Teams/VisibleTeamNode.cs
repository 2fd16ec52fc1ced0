/*
 * Wraps one TeamNode row with two flags, IsExpanded and IsLastChild.
 */
namespace Raldalio.Client.Teams;

public sealed record VisibleTeamNode(TeamNode Row, bool IsExpanded, bool IsLastChild);
