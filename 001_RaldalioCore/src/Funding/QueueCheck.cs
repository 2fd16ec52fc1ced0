namespace Raldalio.Core.Funding
{
    /// <summary>One thing standing between an item on a payment queue and being actioned.</summary>
    public sealed record QueueCheck(string What, string Why);
}
