namespace Raldalio.Application.DTOs.Funding;

public class RunAsMadeResultDto
{
    /// <summary>
    /// The reference the run was recorded under.
    /// </summary>
    public string Reference { get; set; } = string.Empty;
    /// <summary>Work newly marked paid.</summary>
    public List<int> Paid { get; set; } = new();
    /// <summary>Work that already carried a payment — counted, never touched.</summary>
    public List<int> PaidTwice { get; set; } = new();
}
