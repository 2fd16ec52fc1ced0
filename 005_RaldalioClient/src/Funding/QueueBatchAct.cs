namespace Raldalio.Client.Funding;

/// <summary>The queue batch act values its users name.</summary>
public enum QueueBatchAct
{
    Confirm,
    TakeBack,
    Release,
    Unconfirm,
}
