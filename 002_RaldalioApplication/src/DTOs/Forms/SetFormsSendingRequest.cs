namespace Raldalio.Application.DTOs.Forms;

/// <summary>What a manager sends when they switch staff-form sending on or off.</summary>
public sealed record SetFormsSendingRequest(bool On);
