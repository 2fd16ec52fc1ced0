/*
 * Positional record pairing a file name with a string named Base64.
 */
namespace Raldalio.Application.DTOs.Forms;

public sealed record PublicCopyDto(string FileName, string Base64);
