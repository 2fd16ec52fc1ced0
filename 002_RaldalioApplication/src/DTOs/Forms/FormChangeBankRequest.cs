/*
 * Request body carrying one nullable Account string, which may be absent.
 */
namespace Raldalio.Application.DTOs.Forms;

public sealed record FormChangeBankRequest(string? Account);
