namespace Raldalio.Core.Governance;

/// <summary>What the assistant is asked to write a whole policy from.</summary>
public sealed class PolicyBrief
{
    public string Purpose { get; set; } = "";
    public List<string> Covers { get; set; } = [];
    public string Laws { get; set; } = "";
    public PolicyDraftLength Length { get; set; } = PolicyDraftLength.Standard;
    public string Notes { get; set; } = "";
    /// <summary>Written in the manner of the organisation's settled policies.</summary>
    public bool LikeOurs { get; set; } = true;
    public bool Numbered { get; set; }
    /// <summary>What to change in the draft held already; empty on a first ask.</summary>
    public string Changes { get; set; } = "";
}

/// <summary>Something the assistant assumed or could not know, kept on the draft until someone ticks it off.</summary>
public sealed class PolicyCheckNote
{
    public string Id { get; set; } = "";
    public string Title { get; set; } = "";
    public string Detail { get; set; } = "";
    public bool Done { get; set; }
}

/// <summary>A whole policy the assistant drafted, held beside the document until it is used or left.</summary>
public sealed class PolicyProposal
{
    public List<PolicyBlock> Blocks { get; set; } = [];
    public bool Numbered { get; set; }
    public List<PolicyCheckNote> Checks { get; set; } = [];
    /// <summary>The brief it was drafted from, so it can be asked again.</summary>
    public PolicyBrief Brief { get; set; } = new();
    /// <summary>When it was drafted, in UTC.</summary>
    public DateTime At { get; set; }
    /// <summary>Who it was drafted for.</summary>
    public string By { get; set; } = "";
}
