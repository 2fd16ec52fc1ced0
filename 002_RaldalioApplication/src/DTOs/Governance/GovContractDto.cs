/*
 * Data shapes for funding contracts moving between the governance page and the server.
 * GovContractDto carries one contract with its service types, dated rates and numbered documents,
 * and GovContractChoicesDto supplies the funder and service-type lists to pick from. The three
 * request classes carry a contract save, a new rate and a new document, each naming files by id
 * rather than sending a GovFileDto.
 */
using Raldalio.Core.Governance;

namespace Raldalio.Application.DTOs.Governance;

public sealed class GovContractDto
{
    public int Id { get; set; }
    /// <summary>
    /// Strings default to "" and lists to empty ones, so an object built without them still has
    /// values to read.
    /// </summary>
    public string Name { get; set; } = "";
    public int FunderId { get; set; }
    public string Funder { get; set; } = "";
    public string Number { get; set; } = "";
    public List<GovContractServiceTypeDto> ServiceTypes { get; set; } = new();
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public ContractPer Per { get; set; }
    public string? FollowedBy { get; set; }
    public List<GovContractRateDto> Rates { get; set; } = new();
    public DateTime? InvoicedFrom { get; set; }
    public DateTime? InvoicedTo { get; set; }
    public List<GovContractDocumentDto> Documents { get; set; } = new();
}

public sealed class GovContractRateDto
{
    public int Id { get; set; }
    public DateTime From { get; set; }
    public decimal Rate { get; set; }
    public string? Why { get; set; }
    public GovFileDto? File { get; set; }
    public ContractRateSource Source { get; set; }
    public DateTime At { get; set; }
    public string By { get; set; } = "";
    public bool InForce { get; set; }
}

public sealed class GovContractDocumentDto
{
    public int Id { get; set; }
    public int Number { get; set; }
    /// <summary>
    /// File has no default and is marked non-null with null!, so whoever builds this object must
    /// set it.
    /// </summary>
    public GovFileDto File { get; set; } = null!;
    public string? WhatItIs { get; set; }
    public DateTime At { get; set; }
    public string By { get; set; } = "";
}

public sealed class GovContractChoicesDto
{
    public List<GovChoiceDto> Funders { get; set; } = new();
    public List<GovContractServiceTypeDto> ServiceTypes { get; set; } = new();
}

public sealed class GovChoiceDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";
}

public sealed class SaveGovContractRequest
{
    public int? Id { get; set; }
    public int? RenewsId { get; set; }
    public string? Name { get; set; }
    public int FunderId { get; set; }
    public string? Number { get; set; }
    public List<int> ServiceTypeIds { get; set; } = new();
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public ContractPer Per { get; set; }
    /// <summary>
    /// Rate is optional here, unlike GovContractRateRequest, where a rate is always a plain
    /// decimal.
    /// </summary>
    public decimal? Rate { get; set; }
    public int? FileId { get; set; }
}

public sealed class GovContractRateRequest
{
    public int ContractId { get; set; }
    public DateTime From { get; set; }
    public decimal Rate { get; set; }
    public string? Why { get; set; }
    public int? FileId { get; set; }
}

public sealed class GovContractDocumentRequest
{
    public int ContractId { get; set; }
    public int FileId { get; set; }
    public string? WhatItIs { get; set; }
}
