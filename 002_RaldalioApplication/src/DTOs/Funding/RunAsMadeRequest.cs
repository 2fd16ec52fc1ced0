/*
 * Request to record a run as made, uploaded or not.
 */
namespace Raldalio.Application.DTOs.Funding;

public class RunAsMadeRequest
{
    public string? FileName { get; set; }

    public string? ClaimSetHash { get; set; }
    public bool Uploaded { get; set; }
}
