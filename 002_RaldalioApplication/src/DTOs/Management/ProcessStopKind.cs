namespace Raldalio.Application.DTOs.Management;

/// <summary>
/// What stopped a copy.
///
/// <para>A recycle is Azure stopping a copy because answering used more than it may hold — the RAM
/// limit.</para>
/// </summary>
public enum ProcessStopKind
{
    /// <summary>
    /// None comes first, so a default value reads as no stop recorded.
    /// </summary>
    None,
    Clean,
    Recycled,
    Unclean
}
