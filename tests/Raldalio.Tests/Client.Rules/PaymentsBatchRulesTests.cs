using Raldalio.Client.Funding;

namespace Raldalio.Tests.Client.Rules;

/// <summary>A claim and its IRD half travel together: when ticked, and when sent in batches.</summary>
public class PaymentsBatchRulesTests
{
    // 1 and 2 are the two halves of one claim; 3 has no other half.
    private static int? Partner(int id) => id switch { 1 => 2, 2 => 1, _ => null };

    [Theory]
    [InlineData("", "1", "1,2")]       // ticking a half brings the other
    [InlineData("1,2", "2", "")]       // unticking a half takes the other out
    [InlineData("3", "3,1", "3,1,2")]  // added halves go on the end
    public void Ticking_keeps_the_halves_together(string before, string after, string expected) =>
        Assert.Equal(expected, string.Join(",", PaymentsBatchRules.WithPairs(Ids(before), Ids(after), Partner, _ => true)));

    [Fact]
    public void A_half_outside_the_list_is_not_carried() =>
        Assert.Equal([1], PaymentsBatchRules.WithPairs([], [1], Partner, id => id != 2));

    [Fact]
    public void A_pair_is_never_split_across_batches()
    {
        var batches = PaymentsBatchRules.ConfirmBatches([3, 1, 2, 3], Partner, size: 2);
        Assert.Equal(["3", "1,2"], batches.Select(b => string.Join(",", b)));
    }

    private static int[] Ids(string s) => s.Length == 0 ? [] : s.Split(',').Select(int.Parse).ToArray();
}
