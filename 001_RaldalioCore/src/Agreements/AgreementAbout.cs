namespace Raldalio.Core.Agreements
{
    /// <summary>
    /// The "About this agreement" aside between clause 2 and clause 3: labelled text,
    /// carried as data like an "affected" clause so the order can be changed later.
    /// </summary>
    public sealed record AgreementAbout(string Heading, string Text);
}
