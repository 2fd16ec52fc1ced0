namespace Raldalio.Application.DTOs.Funding;

public class CancelBankFileRequest
{
    /// <summary>Whether the file was actually sent — a low-value run needs no
    /// uploading, and the reversed run's history records which it was.</summary>
    public bool NotUploaded { get; set; }
}
