using Raldalio.Core.Governance;

namespace Raldalio.Core.Entities.Tenant.Governance;

/// <summary>One contract with one funder.</summary>
public class GovContract
{
    public int Id { get; set; }

    public int FunderId { get; set; }
    public string Name { get; set; } = "";

    public string ContractNumber { get; set; } = "";
    /// <summary>
    /// The contract runs from StartDate through EndDate inclusive. A contract ending on 30 June
    /// still covers tasks dated 30 June.
    /// </summary>
    public DateTime StartDate { get; set; }

    /// <summary>Inclusive. A task dated on the final day is in scope.</summary>
    public DateTime EndDate { get; set; }

    /// <summary>
    /// What the rate is charged per.
    /// </summary>
    public ContractPer Per { get; set; }

    /// <summary>Set once this contract has been imported from the legacy system.</summary>
    public int? Pc3ContractId { get; set; }
    public DateTime CreatedAt { get; set; }
    public int CreatedBy { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public int? ModifiedBy { get; set; }
}

/// <summary>
/// A service type on a contract, so a contract can carry more than one.
/// </summary>
public class GovContractServiceType
{
    /// <summary>
    /// A link row. Each ContractId and ServiceTypeId pair appears once.
    /// </summary>
    public int ContractId { get; set; }
    public int ServiceTypeId { get; set; }
}

/// <summary>
/// A change of rate on a contract, dated, with the written reason.
/// </summary>
public class GovContractRate
{
    public int Id { get; set; }
    public int ContractId { get; set; }

    /// <summary>The day the rate takes effect.</summary>
    public DateTime FromDate { get; set; }
    /// <summary>
    /// Applies from FromDate until the next row's FromDate for the same contract.
    /// </summary>
    public decimal Rate { get; set; }

    /// <summary>The reason for the change, in writing.</summary>
    public string? Why { get; set; }

    /// <summary>The document that evidences it.</summary>
    public int? FileId { get; set; }
    /// <summary>
    /// Where the rate change came from.
    /// </summary>
    public ContractRateSource Source { get; set; }
    /// <summary>
    /// When the row was recorded, as opposed to when the rate took effect.
    /// </summary>
    public DateTime At { set; get; }
    public int ById { get; set; }
}

/// <summary>
/// A document held with a contract, by number.
/// </summary>
public class GovContractDocument
{
    public int Id { get; set; }
    public int ContractId { get; set; }

    /// <summary>Which document on the contract, counted within that contract.</summary>
    public int Number { get; set; }

    /// <summary>A <see cref="GovFile"/>.</summary>
    public int FileId { get; set; }

    /// <summary>What the document is, not what it says. Sparse.</summary>
    public string? WhatItIs { get; set; }
    public DateTime At { set; get; }
    public int ById { get; set; }
}
