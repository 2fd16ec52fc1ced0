namespace Raldalio.Client.Offline.Items;

/// <summary>The receipts verify outcome values its users name.</summary>
public enum ReceiptsVerifyOutcome
{
    NotAnswered,
    Answered,
}
