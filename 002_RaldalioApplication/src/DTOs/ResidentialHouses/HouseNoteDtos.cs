using Raldalio.Core.Houses;

namespace Raldalio.Application.DTOs.ResidentialHouses;

public sealed class HouseNotesDto
{
    public List<HouseNoteDto> Notes { get; set; } = [];

    /// <summary>What a note may be filed under here: this house's own and the organisation's.</summary>
    public List<HouseChoiceDto> Categories { get; set; } = [];

    /// <summary>
    /// The tiers the one writing may escalate into, lowest first, an empty one where the
    /// record's ordinary staff may write none.
    /// </summary>
    public List<HouseChoiceDto> WritableTiers { get; set; } = [];

    public bool CanAdd { get; set; }
    public bool CanSeeReceipts { get; set; }

    /// <summary>
    /// Who has read what the one reading may see, one row an item with its readers, so a
    /// screen names them.
    /// </summary>
    public List<ReadByItemDto> ReadBy { get; set; } = [];
}

public sealed class HouseNoteDto
{
    public int Id { get; set; }
    public int HouseId { get; set; }

    /// <summary>
    /// Both are nullable, so a reader has to cope with a note that carries no site.
    /// </summary>
    public int? SiteId { get; set; }
    public string? SiteName { get; set; }

    /// <summary>
    /// The text fields start as empty strings, so a serialized note always carries them as strings
    /// and never as null.
    /// </summary>
    public string Category { get; set; } = "";
    public DateTime WrittenAt { get; set; }
    public string Title { get; set; } = "";
    public string Body { get; set; } = "";
    public string AuthorName { get; set; } = "";

    /// <summary>The category's id, that a writer may name one by it; <see cref="Category"/> is its name.</summary>
    public int CategoryId { get; set; }

    /// <summary>The tier the note sits at, or <see langword="null"/> at the lowest.</summary>
    public int? TierId { get; set; }

    public string? TierName { get; set; }

    /// <summary>Who wrote it, which is what decides whether the one reading may <see cref="CanChange"/> it.</summary>
    public int AuthorId { get; set; }

    public string? EditedByName { get; set; }

    /// <summary>Whether the one reading may change it: its own, or one they are cleared to view.</summary>
    public bool CanChange { get; set; }
}

/// <summary>
/// A new note. Every part of it is judged against the catalogue and the writer's own
/// clearance, never against anything the client says of its own.
/// </summary>
public sealed class SaveHouseNoteRequest
{
    /// <summary>
    /// Every field here is nullable. A part the client leaves out arrives as null rather than as
    /// zero or empty, so absence can be told apart from a real value.
    /// </summary>
    public int? CategoryId { get; set; }
    public string? Title { get; set; }
    public string? Body { get; set; }

    /// <summary>
    /// Null is not the same as zero here. Matching the note's own TierId, null stands for the
    /// lowest tier.
    /// </summary>
    public int? TierId { get; set; }

    /// <summary>The one per touch, as an occurrence's is, for a client which must safely retry.</summary>
    public string? IdempotencyKey { get; set; }

    /// <summary>Other houses a client-wide note is also for; not the tab's own.</summary>
    public List<int> AlsoHouseIds { get; set; } = [];
}

public sealed class HouseBriefingDto
{
    public List<BriefingItemDto> Items { get; set; } = [];
    public BriefingLookbackDto Lookback { get; set; } = new();
    public int PendingCount { get; set; }

    public bool GateApplies { get; set; }

    public bool GateBlocks { get; set; }

    public bool SeesNotes { get; set; }

    public bool CanSeeReceipts { get; set; }
    public bool CanChangeLookback { get; set; }
    public List<ReadByItemDto> ReadBy { get; set; } = [];
}

public sealed class EntryBriefingDto
{
    public List<BriefingItemDto> Items { get; set; } = [];
    public int PendingCount { get; set; }

    public bool GateApplies { get; set; }

    public bool GateBlocks { get; set; }

    public bool SeesNotes { get; set; }
}

public sealed class BriefingLookbackDto
{
    public int HouseNotes { get; set; }
    public int ResidentNotes { get; set; }
    public int Hazards { get; set; }
    public int Incidents { get; set; }

    /// <summary>
    /// Starts at 14, unlike the four per-kind counts above it, which start at zero until they are
    /// filled.
    /// </summary>
    public int NewStarterDays { get; set; } = 14;

    public bool Overridden { get; set; }
}

/// <summary>One item and every person shown it, one row the read-log drill-down prints.</summary>
public sealed class ReadByItemDto
{
    /// <summary>
    /// Kind and ItemId together identify the item, because items of different kinds each keep their
    /// own ids.
    /// </summary>
    public BriefingItemKind Kind { get; set; }
    public int ItemId { get; set; }
    public string Title { get; set; } = "";

    public string Meta { get; set; } = "";

    public List<ReaderDto> Readers { get; set; } = [];
}

/// <summary>One person and when they read it.</summary>
public sealed class ReaderDto
{
    public int PersonId { get; set; }
    public string Name { get; set; } = "";

    /// <summary>
    /// When they read it, <see langword="null"/> where they have opened the item no further than
    /// the briefing's own listing.
    /// </summary>
    public DateTime? ReadAt { get; set; }
}

public sealed class BriefingItemDto
{
    public BriefingItemKind Kind { get; set; }
    public int ItemId { get; set; }
    public string Section { get; set; } = "";
    public string Title { get; set; } = "";
    public string Meta { get; set; } = "";
    public string Body { get; set; } = "";
    public string Where { get; set; } = "";
    public DateTime At { get; set; }
    public bool Pending { get; set; }

    /// <summary>When this reader ticked it, <see langword="null"/> while it is still pending for them.</summary>
    public DateTime? ReadAt { get; set; }

    public bool Own { get; set; }

    /// <summary>The form occurrence a notification opens, when it carries one.</summary>
    public int? FormId { get; set; }

    public int? HouseId { get; set; }

    public int? SiteId { get; set; }
}

public sealed class BriefingReceiptRequest
{
    /// <summary>
    /// The same Kind and ItemId pair that names an item in the briefing and read-by lists. ItemId
    /// alone would be ambiguous across kinds.
    /// </summary>
    public BriefingItemKind Kind { get; set; }
    public int ItemId { get; set; }
}

/// <summary>
/// The house's own soft keys, four numbers of recent days a confirmation screen totals each
/// item against. Any field left unsupplied keeps the value it has.
/// </summary>
public sealed class BriefingLookbackRequest
{
    /// <summary>
    /// Each of these is nullable, so an unsupplied one can be told apart from zero and left as it
    /// stands, as the summary says.
    /// </summary>
    public int? HouseNotes { get; set; }
    public int? ResidentNotes { get; set; }
    public int? Hazards { get; set; }
    public int? Incidents { get; set; }

    public bool UseOrganisation { get; set; }

    public string? Reason { get; set; }
}
