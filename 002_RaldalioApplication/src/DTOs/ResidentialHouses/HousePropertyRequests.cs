using Raldalio.Core.Houses;

namespace Raldalio.Application.DTOs.ResidentialHouses;

public sealed class SaveHouseItemRequest
{
    /// <summary>The client's own id echoed back, for the offline replay queue.</summary>
    public int? ClientId { get; set; }

    public string? Name { get; set; }
    public int? CategoryId { get; set; }
    public string? Description { get; set; }
    public string? Location { get; set; }

    /// <summary>
    /// Nullable, so an item with no known value is kept distinct from one valued at zero.
    /// </summary>
    public decimal? Value { get; set; }
}

public sealed class ItemEventRequest
{
    public AssetEventType? Type { get; set; }

    /// <summary>The editor's date accepted as entered, its time half zero: the occurrence is when it was done, not when it was typed.</summary>
    public DateTime? Date { get; set; }

    public string? Description { get; set; }
    public decimal? Cost { get; set; }
}

public sealed class SaveMaintenanceTaskRequest
{
    public string? TaskName { get; set; }
    public int? CategoryId { get; set; }
    public MaintenanceFrequency? Frequency { get; set; }

    public DateTime? NextDue { get; set; }

    public decimal? EstimatedCost { get; set; }
    public string? Contractor { get; set; }
    public string? ContractorPhone { get; set; }
    public string? Notes { get; set; }

    /// <summary>
    /// Nullable here, unlike the list on the note request. An omitted list (null) can therefore be
    /// told apart from one sent empty.
    /// </summary>
    public List<int>? AlsoHouseIds { get; set; }

    public DateTime? LastDone { get; set; }

    public decimal? ActualCost { get; set; }

    /// <summary>
    /// The ModifiedAt the client last read, as MaintenanceTaskDto carries it.
    /// </summary>
    public DateTime? ModifiedAt { get; set; }
}

public sealed class CompleteTaskRequest
{
    public DateTime? CompletedOn { get; set; }

    public decimal? Cost { get; set; }

    public string? Contractor { get; set; }

    public string? ContractorPhone { get; set; }
    public string? Note { get; set; }
}

public sealed class ReactivateTaskRequest
{
    public DateTime? NextDue { get; set; }
}

public sealed class BookTaskRequest
{
    /// <summary>The day; where it stands it is carried in full, the time half riding zero.</summary>
    public DateTime? Date { get; set; }

    /// <summary>The window, where one already stands it is kept whole.</summary>
    public TimeSpan? Start { get; set; }

    public TimeSpan? End { get; set; }

    /// <summary>Withdraw the booking rather than move it.</summary>
    public bool Clear { get; set; }
}

public sealed class SaveUtilityRequest
{
    public int? TypeId { get; set; }
    public string? Provider { get; set; }
    public string? Account { get; set; }
    public string? Phone { get; set; }
    public UtilityPaymentMethod? Method { get; set; }

    /// <summary>The day of the month it comes out on, where DirectDebit.</summary>
    public int? PaymentDay { get; set; }

    public decimal? Amount { get; set; }
    public string? Notes { get; set; }
}
