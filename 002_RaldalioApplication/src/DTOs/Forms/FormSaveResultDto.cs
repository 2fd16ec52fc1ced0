using System.Collections.Generic;
using Raldalio.Core.Forms;

namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// The checked outcome of a user's save.
/// </summary>
public sealed record FormSaveResultDto
{
    /// <summary>
    /// This make whether the save was accepted and stored.
    /// </summary>
    public bool Ok { get; init; }

    /// <summary>
    /// This make every rule broken, named; empty on a good save.
    /// </summary>
    public List<string> Problems { get; init; } = new();

    /// <summary>
    /// This make where each broken problem is, so the page can mark it.
    /// </summary>
    public List<FormProblem> Marked { get; init; } = new();

    /// <summary>
    /// This make who will know it, named part by part, for confidential.
    /// </summary>
    public List<FormReachDto> Wide { get; init; } = new();

    /// <summary>
    /// This make the refreshed design so the page updates without a reload.
    /// </summary>
    public FormDesignDto? Design { get; init; }
}
