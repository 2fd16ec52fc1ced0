namespace Raldalio.Client.Offline.Items
{
	/// <summary>Always online, for hosts that only start the service while they, too, are.</summary>
	public sealed class AlwaysOnline : IOutboxConnection
	{
		/// <summary>
		/// Never reports offline, so the outbox never waits for a connection here.
		/// </summary>
		public bool IsOnline => true;
	}

	/// <summary>
	/// What a pass over the programme's work did, with the items sent and answered counted.
	/// </summary>
	/// <param name="Outcome">What the pass did.</param>
	/// <param name="Sent">The number of items that were sent.</param>
	/// <param name="NeedsYou">The number answered with a need for work.</param>
	public sealed record OutboxPass(OutboxPassOutcome Outcome, int Sent = 0, int NeedsYou = 0);
}
