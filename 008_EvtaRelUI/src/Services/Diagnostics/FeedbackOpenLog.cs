using Raldalio.Application.DTOs.Management;
using Raldalio.Client;

namespace EvtaRel.UI.Services.Diagnostics;

/// <summary>
/// The FIRST step of a problem report: how often each <c>feedback:</c> screen
/// was opened, against how often its form was sent.
///
/// Its own log, built on the generic counting machinery: entries of the same
/// screen are added together and sent up in batches.
/// </summary>
public sealed class FeedbackOpenLog : ScreenCountLog<FeedbackOpenEntry, FeedbackOpenBatch>
{
	/// <summary>
	/// Defaults match EditorTrailLog; the base class owns storage, batching and sending.
	/// </summary>
	public FeedbackOpenLog(Func<IRaldalioApiClient> api, ISessionStorage session,
		IScreenCountStore<FeedbackOpenEntry, FeedbackOpenBatch>? store = null, TimeProvider? clock = null,
		Func<Connectivity.IConnectionState>? connection = null, string? appVersion = null, string? app = null)
		: base(api, session, store, clock, connection, appVersion, app) { }

	/// <summary>One of the <c>feedback:</c> screens was opened — the card, or a type's form.</summary>
	public void Opened(string screen) => Count(new(screen, Opened: 1, Sent: 0));

	/// <summary>The form's Send was acted on — the numerator, against <see cref="Opened"/> as the denominator.</summary>
	public void Sent(string screen) => Count(new(screen, Opened: 0, Sent: 1));

	protected override string ScreenOf(FeedbackOpenEntry entry) => entry.Screen;
	/// <summary>
	/// Entries are merged by screen name, so Sent can be compared against Opened per screen; the
	/// base only merges entries sharing ScreenOf.
	/// </summary>
	protected override FeedbackOpenEntry Merge(FeedbackOpenEntry was, FeedbackOpenEntry add) =>
		new(was.Screen, was.Opened + add.Opened, was.Sent + add.Sent);
	protected override FeedbackOpenBatch Close(Guid batchId, DateTime fromUtc, DateTime toUtc, IReadOnlyList<FeedbackOpenEntry> screens) =>
		new(batchId, fromUtc, toUtc, App, AppVersion, screens);
	/// <summary>
	/// The base uses the batch end time, likely to order or age stored batches.
	/// </summary>
	protected override DateTime ToUtcOf(FeedbackOpenBatch batch) => batch.ToUtc;
	protected override Task<bool> SendBatchAsync(IRaldalioApiClient api, FeedbackOpenBatch batch) =>
		api.SendFeedbackOpensAsync(batch);
}
