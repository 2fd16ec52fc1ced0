/*
 * Money and item entities for a house, each a HouseRecord. A fund has an allocated amount and a
 * top-up schedule. Its entries can point at an entry they reverse or replace, and receipt files
 * attach to an entry. Assets and client belongings carry their own removal fields.
 * ResidentialItemEvent holds the shared event fields and is subclassed once for assets and once
 * for belongings, each adding only its owner's id.
 */
using Raldalio.Core.Houses;
using System;

namespace Raldalio.Core.Entities.Tenant.Houses
{
    public class ResidentialFund : HouseRecord
    {
        public int HouseId { get; set; }

        public string Name { get; set; }

        public string BankReferenceEncrypted { get; set; }

        public decimal AllocatedAmount { get; set; }

        public DateTime? NextTopUpDate { get; set; }

        public DateTime? PeriodStartDate { get; set; }

        public int? ScheduleSetBy { get; set; }

        /// <summary>
        /// AnchorDay is a nullable byte, so when set it can only hold 0 to 255.
        /// </summary>
        public byte? AnchorDay { get; set; }

        /// <summary>
        /// Defaults to Weekly.
        /// </summary>
        public HouseFundFrequency Frequency { get; set; } = HouseFundFrequency.Weekly;
    }

    public class ResidentialFundEntry : HouseRecord
    {
        public int FundId { get; set; }

        /// <summary>
        /// EntryDate and EntryAt are both non-nullable DateTime values held as separate fields.
        /// </summary>
        public DateTime EntryDate { get; set; }

        public DateTime EntryAt { get; set; }

        public HouseFundEntryType Type { get; set; }

        public decimal Amount { get; set; }

        public DateTime? AllocationDueDate { get; set; }

        /// <summary>
        /// ReversesEntryId and ReplacesEntryId are nullable Ids of other entries, and both may be
        /// null on an ordinary entry.
        /// </summary>
        public int? ReversesEntryId { get; set; }

        public int? ReplacesEntryId { get; set; }

        public int? LegacySiteExpenseId { get; set; }

        /// <summary>
        /// Defaults to Manual, and Description below defaults to an empty string.
        /// </summary>
        public HouseFundEntryOrigin Origin { get; set; } = HouseFundEntryOrigin.Manual;

        public string Description { get; set; } = "";

        public string Reason { get; set; }

        public int? StaffUserId { get; set; }
    }

    public class ResidentialFundReceipt : HouseRecord
    {
        public int EntryId { get; set; }

        public string FileName { get; set; } = "";

        public string ContentType { get; set; } = "";

        public long FileSize { get; set; }

        /// <summary>
        /// The file bytes are held in the row itself. FileSize and ContentHash are plain properties
        /// beside them, so any agreement between the three depends on whoever sets them.
        /// </summary>
        public byte[] FileData { get; set; }

        public string ContentHash { get; set; } = "";

        public DateTime UploadedAt { get; set; }

        public int? UploadedBy { get; set; }
    }

    public class ResidentialAsset : HouseRecord
    {
        public int HouseId { get; set; }

        public string Name { get; set; } = "";

        public string Description { get; set; }

        public int CategoryId { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// IsRemoved is separate from the inherited IsDeleted flag and has its own RemovedAt and
        /// RemovedBy.
        /// </summary>
        public bool IsRemoved { get; set; }

        public DateTime? RemovedAt { get; set; }

        public int? RemovedBy { get; set; }
    }

    /// <summary>
    /// Abstract. ResidentialAssetEvent adds AssetId and ResidentialBelongingEvent adds BelongingId.
    /// </summary>
    public abstract class ResidentialItemEvent : HouseRecord
    {
        public AssetEventType EventType { get; set; }

        public DateTime EventDate { get; set; }

        public string Description { get; set; }

        public decimal? Cost { get; set; }
    }

    public class ResidentialAssetEvent : ResidentialItemEvent
    {
        public int AssetId { get; set; }
    }

    public class ResidentialBelonging : HouseRecord
    {
        public int HouseId { get; set; }

        public int ClientId { get; set; }

        public string Name { get; set; } = "";

        public string Description { get; set; }

        public int CategoryId { get; set; }

        public string Location { get; set; }

        /// <summary>
        /// Nullable decimal, so a belonging can be recorded with no value.
        /// </summary>
        public decimal? Value { get; set; }

        public bool IsRemoved { get; set; }

        public DateTime? RemovedAt { get; set; }

        public int? RemovedBy { get; set; }
    }

    public class ResidentialBelongingEvent : ResidentialItemEvent
    {
        public int BelongingId { get; set; }
    }
}
