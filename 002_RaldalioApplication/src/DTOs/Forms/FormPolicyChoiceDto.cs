namespace Raldalio.Application.DTOs.Forms;

/// <summary>A policy an <c>allow</c>/<c>aria-approved</c> message rule may require.</summary>
public sealed record FormPolicyChoiceDto(int Id, string Title);
