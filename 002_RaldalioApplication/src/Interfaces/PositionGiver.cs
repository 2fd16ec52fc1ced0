namespace Raldalio.Application.Interfaces
{
    /// <summary>
    /// Who is giving a position, and at what rank.
    /// </summary>
    /// <remarks>
    /// Built once, at the place the giver is known, so that every way of giving a position is answered by the
    /// same two questions and, through this one decision, by the same rule: you may give below your own
    /// rank, not at or above it.
    /// </remarks>
    public sealed record PositionGiver(int UserId, int Rank, bool IsAdministrator, bool HoldsChangePositionKey)
    {
        /// <summary>The words a person is shown when the position ranks at or above their own.</summary>
        public const string NotYoursToGive = "That position ranks at or above your own, so it is not yours to give.";
    }
}
