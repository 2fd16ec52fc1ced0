namespace Raldalio.Application.DTOs.Taxis;

/// <summary>
/// The taxi account a client has put money in with: a company, the
/// account number the company gave them, and the voucher cards the
/// account's money comes off.
/// </summary>
public class TaxiAccountDto
{
    public int Id { get; set; }
    public int ClientId { get; set; }

    public int CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    /// <summary>
    /// Defaults to true, so the company counts as active unless the value is set otherwise.
    /// </summary>
    public bool CompanyIsActive { get; set; } = true;

    /// <summary>The company's phone number, email address and
    /// account number, so the office has them at hand.</summary>
    public string? CompanyPhone { get; set; }
    public string? CompanyEmail { get; set; }
    public string? CompanyAccountNumber { get; set; }

    /// <summary>How the company wants its bookings made.</summary>
    public string? CompanyBookingNotes { get; set; }

    public string? Reference { get; set; }
    /// <summary>
    /// A null Budget means no budget is set, which differs from a budget of zero.
    /// </summary>
    public decimal? Budget { get; set; }
    public string? Note { get; set; }
    /// <summary>
    /// IsPrimary marks this as the client's main account.
    /// </summary>
    public bool IsPrimary { get; set; }

    /// <summary>Whether the account has been archived; an archived account no longer counts beside the others.</summary>
    public bool IsArchived { get; set; }

    /// <summary>The voucher cards the account has been given.</summary>
    public List<TaxiVoucherCardDto> Cards { get; set; } = new();
}

/// <summary>A voucher card the account has been given.</summary>
public class TaxiVoucherCardDto
{
    public string CardNumber { get; set; } = string.Empty;
    /// <summary>
    /// StateDate records when the card reached this State and may be null.
    /// </summary>
    public Core.Enums.TaxiVoucherCardState State { get; set; }
    public DateTime? StateDate { get; set; }
}

/// <summary>
/// A voucher card taken off an account, sent to be archived with the company it was on.
/// </summary>
public class TaxiVoucherCardRequest
{
    public int? CompanyId { get; set; }
    public string CompanyName { get; set; } = string.Empty;
    public string CardNumber { get; set; } = string.Empty;
    public Core.Enums.TaxiVoucherCardState State { get; set; }
    public DateTime? StateDate { get; set; }
}

/// <summary>
/// The fields of a taxi account as they are saved.
/// </summary>
public class SaveTaxiAccountRequest
{
    /// <summary>The company already on file.</summary>
    public int? CompanyId { get; set; }

    /// <summary>
    /// NewCompany lets the company be created in the same save when CompanyId does not name one
    /// already on file.
    /// </summary>
    public SaveTaxiCompanyRequest? NewCompany { get; set; }

    public string? Reference { get; set; }
    /// <summary>
    /// Cards holds the account's whole card list as it is saved, not only additions.
    /// </summary>
    public List<TaxiVoucherCardDto> Cards { get; set; } = new();
    public decimal? Budget { get; set; }
    public string? Note { get; set; }
    /// <summary>
    /// Nullable, so a null IsPrimary can be told apart from an explicit false.
    /// </summary>
    public bool? IsPrimary { get; set; }
}
