/*
 * A bank file as bytes, with its row count, total and claim-set hash; Content defaults to an empty
 * array.
 */
namespace Raldalio.Application.DTOs.Funding;

public class BankFileDto
{
    public string FileName { get; set; } = string.Empty;
    public byte[] Content { get; set; } = Array.Empty<byte>();
    public int BankRows { get; set; }
    public decimal Total { get; set; }
    public List<int> PaidLeftOut { get; set; } = new();
    public DateTime ProcessingDate { get; set; }
    public string? ClaimSetHash { get; set; }
}
