using Raldalio.Core.Enums;

namespace Raldalio.Client.Funding;

/// <summary>
/// What the review queue asks before it acts on a selected claim, kept apart from the page that puts
/// it on screen.
///
/// <para>
/// The page used to write this text itself, so it could not be tested, and the gate that decides
/// whether the button is enabled is decided separately, in the page — which let the sentence and the
/// button disagree. <see cref="QueueAsks.Decline"/> and <see cref="QueueAsks.Batch"/> return both an
/// ask and its gate together, which is what was wrong before: the page composed its own button text
/// from state the note did not see, so a session that had re-run review still read "Decline on
/// request" and claimed every re-checked claim would be declined.
/// </para>
///
/// <para>
/// A gate is the reason <c>null</c> when the action may proceed and a sentence when it may not. Every
/// other member is the reason and cannot be <c>null</c>, so the type cannot say "needs reasons" about
/// a reason it does not have.
/// </para>
///
/// <para>
/// Each reason is also carried as <see cref="QueueFlag"/> values, one per warning, so the note can
/// show them as a list and a test can count or remove them without matching sentences.
/// </para>
///
/// Kept pure so the whole of the operation is checkable without Blazor.
/// </summary>
public sealed record QueueAsk(string Title, string Body, IReadOnlyList<QueueFlag> Flags, string Action, string? Gate);

/// <summary>
/// One reason an action warrants a note, with what it is about.
/// </summary>
/// <param name="Text">The sentence, in the journal's own words.</param>
/// <param name="Ids">The claim or claims it is about. One per claim where the candidates are separate so each sentence can be traced; one per group where a single reason covers several.</param>
/// <param name="Name">
/// The person and amount a proven name names, as <c>"Jane Doe $812.40"</c>; empty for any other kind
/// of reason. The note is written once for both kinds, so the sentence is shared: and being shared
/// is why the name travels as a field rather than as text the note writes itself, which is what let
/// one reason be expressed in two different sentences depending on the count.
/// </param>
/// <param name="Means">
/// What the reason is, in a word the provider knows: <c>"Invoice match"</c>, <c>"Duplicate of a
/// reimbursement"</c>, <c>"Same invoice number"</c>. Empty where the sentence already says which
/// kind, as the group warnings which name theirs do.
/// </param>
public sealed record QueueFlag(string Text, IReadOnlyList<int> Ids, string Name, string? Means = null);
