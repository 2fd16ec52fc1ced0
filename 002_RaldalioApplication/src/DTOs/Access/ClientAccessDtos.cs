namespace Raldalio.Application.DTOs.Access;

/// <summary>Who may sign a client's booked visits into the portal. At most one
/// ACTIVE main login per client.</summary>
public sealed class ClientLoginsDto
{
    public int ClientId { get; set; }
    public string ClientName { get; set; } = "";
    public string ClientFirst { get; set; } = "";

    public string? PrimaryContactName { get; set; }

    /// <summary>The one main login, or null.</summary>
    public ClientLoginRowDto? Main { get; set; }

    /// <summary>Carers signed in on the back of that main login.</summary>
    public List<ClientLoginRowDto> Under { get; set; } = [];

    /// <summary>People assigned to the client or carers — offered to
    /// give the main login to, or to add.</summary>
    public List<ClientLoginCandidateDto> Network { get; set; } = [];

    /// <summary>People not assigned to the client at all.</summary>
    public List<ClientLoginCandidateDto> Contractors { get; set; } = [];

    /// <summary>The last changes that were refused, and why.</summary>
    public List<ClientLoginChangeDto> Recent { get; set; } = [];

    public bool CanChange { get; set; }

    /// <summary>The caller holds the main login.</summary>
    public bool IsHolder { get; set; }

    /// <summary>Who may share the main login out.</summary>
    public bool CanShare { get; set; }

    /// <summary>Why a change is refused. Null when it is allowed.</summary>
    public string? CannotMake { get; set; }

    /// <summary>May take someone on or off the account at all.</summary>
    public bool CanManage { get; set; }

    /// <summary>May hand a contractor in as a login.</summary>
    public bool CanAddContractors { get; set; }

    /// <summary>
    /// Unsigned, so it can never go below zero.
    /// </summary>
    public uint Givable { get; set; }
}

/// <summary>A person who may be given a login at the client.</summary>
public sealed class ClientLoginCandidateDto
{
    public int Id { get; set; }
    public string Name { get; set; } = "";

    /// <summary>The worker's job at the client, for telling two people who
    /// share a name apart.</summary>
    public string? Relationship { get; set; }

    /// <summary>Their work email. Null where we hold none.</summary>
    public string? Email { get; set; }

    /// <summary>Already signed in at the client — as the main login or a carer.</summary>
    public bool AlreadySignsIn { get; set; }
}

/// <summary>One thing that was refused about the client's logins.</summary>
public sealed class ClientLoginChangeDto
{
    public DateTime At { get; set; }
    public string Says { get; set; } = "";
}
