using Raldalio.Application.Replay;
using Raldalio.Core.Offline;

namespace Raldalio.Client.Offline.Items
{
	/// <summary>
	/// The setting of a programme's offline held work: how much of it is kept, and the
	/// programme identity its replay header is written with.
	/// </summary>
	public sealed class HeldWorkOptions
	{
		/// <param name="writerVersion">The programme identity a held unit's replay header is
		/// written with.</param>
		public HeldWorkOptions(string writerVersion)
		{
			// Building a throwaway header makes a bad identity fail here, at setup, rather than
			// when the first unit is written.
			ReplayHeaderWriter.Replay(Guid.NewGuid(), writerVersion, 1); // validates the shape
			WriterVersion = writerVersion;
		}

		/// <summary>The most held work, in bytes, that may be kept at once.</summary>
		public long MaxHeldBytes { get; init; } = 200L * 1024 * 1024;

		/// <summary>Disk space, in bytes, that is left free.</summary>
		public long FreeSpaceMargin { get; init; } = 50L * 1024 * 1024;

		/// <summary>The programme identity a held unit's replay header is written with.</summary>
		public string WriterVersion { get; }

		/// <summary>
		/// Whether held work ends by being erased.
		/// </summary>
		public bool EraseAtEnd { get; init; }

		/// <summary>
		/// The unit the given account keeps its record in, if any; null for none.
		/// </summary>
		public Func<OfflineAccount, Guid?>? KeptOn { get; init; }
	}
}
