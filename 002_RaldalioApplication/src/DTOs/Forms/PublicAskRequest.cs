/*
 * Positional record holding one question string, compared by value.
 */
namespace Raldalio.Application.DTOs.Forms;

public sealed record PublicAskRequest(string Question);
