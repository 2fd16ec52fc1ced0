using System.Threading;

namespace Raldalio.Client.Offline.Items
{
	/// <summary>
	/// The programme's time as told from what is in hand: the latest UTC clock any sent record
	/// carried. Consulted alongside the local clock, because the programme settles marks and
	/// receipts on its own notion of now, so a system clock that has drifted would show what is
	/// due as not yet due, or as due early.
	/// </summary>
	public sealed class HeldServerTime
	{
		/// <summary>Ticks of the latest: 0 until something was heard.</summary>
		private long _ticks;

		/// <summary>The latest UTC clock heard of; null until something was heard.</summary>
		public DateTime? Latest
		{
			get
			{
				var ticks = Interlocked.Read(ref _ticks);
				// Zero doubles as "nothing heard", so a reading at tick 0 would be dropped; any
				// real clock is far above it.
				return ticks > 0 ? new DateTime(ticks, DateTimeKind.Utc) : null;
			}
		}

		/// <summary>Notes a UTC clock reading that was heard; anything else is not one.</summary>
		public void Saw(DateTime? serverUtc)
		{
			// Local and unspecified readings are ignored, so a local-time value is never mixed in
			// as UTC.
			if (serverUtc is not { Kind: DateTimeKind.Utc } utc)
			{
				return;
			}

			var ticks = utc.Ticks;
			// Moves only forward: the loop stops once the stored value is at least this one, and a
			// lost race retries against what the other writer stored.
			for (var observed = Interlocked.Read(ref _ticks); ticks > observed;)
			{
				var beforeSwap = Interlocked.CompareExchange(ref _ticks, ticks, observed);
				if (beforeSwap == observed)
				{
					break;
				}

				observed = beforeSwap;
			}
		}

		/// <summary>The later of two clocks, either of which may be absent.</summary>
		public static DateTime? Later(DateTime? a, DateTime? b) =>
			a is null || (b is not null && a <= b) ? b : a;
	}
}
