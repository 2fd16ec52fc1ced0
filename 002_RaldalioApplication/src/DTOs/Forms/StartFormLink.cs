namespace Raldalio.Application.DTOs.Forms;

/// <summary>
/// Kobling til det der åbnede skemaet: <see cref="Kind"/> angiver hvilken
/// slags ophav, og <see cref="TargetId"/> er ophavets Id.
/// </summary>
public sealed record StartFormLink(string Kind, int TargetId);
