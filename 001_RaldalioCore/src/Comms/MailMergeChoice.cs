namespace Raldalio.Core.Comms;

/// <summary>
/// The four answers a mail-merge recipient can give about being written to, and the channels each one
/// opts them out of. <see cref="Of"/> turns a set of opted-out channels into an answer, and
/// <see cref="OptsOut"/> turns an answer back into the channels.
/// </summary>
public static class MailMergeChoice
{
	public const string Wanted   = "Wanted";
	public const string NoEmails = "No emails";
	public const string NoTexts  = "No texts";
	public const string NotWanted = "Not wanted";

	/// <summary>All four, in the order they are offered.</summary>
	public static readonly IReadOnlyList<string> All = [Wanted, NoEmails, NoTexts, NotWanted];

	/// <summary>The answer of a person who has <paramref name="optedOut"/> of those channels.</summary>
	public static string Of(IEnumerable<CommsChannel> optedOut)
	{
		// Duplicates fold into the set, and an empty list gives Wanted.
		var set = optedOut.ToHashSet();
		var bars = set.Contains(CommsChannel.Email);
		var clicked  = set.Contains(CommsChannel.Sms);
		// Email and Sms together give NotWanted; any other channel in the set is ignored.
		return bars && clicked ? NotWanted : bars ? NoEmails : clicked ? NoTexts : Wanted;
	}

	/// <summary>Which channels an answer opts out of, or <c>null</c> when it is not one of the four.</summary>
	public static IReadOnlySet<CommsChannel>? OptsOut(string? choice) => choice?.Trim() switch
	{
		Wanted   => new HashSet<CommsChannel>(),
		NoEmails => new HashSet<CommsChannel> { CommsChannel.Email },
		NoTexts  => new HashSet<CommsChannel> { CommsChannel.Sms },
		NotWanted => new HashSet<CommsChannel> { CommsChannel.Email, CommsChannel.Sms },
		_        => null,
	};
}
