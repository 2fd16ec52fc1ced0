using Raldalio.Application.DTOs.Forms;
using Raldalio.Client.Forms;
using Raldalio.Core.Forms;

namespace Raldalio.Tests.Client.Rules;

/// <summary>The Forms area's readings of the register and the counts over its heading.</summary>
public class FormsCentreRulesTests
{
    private static FormListRowDto Row(string type, FormRecordState state, bool onYou = false) =>
        new() { Id = 1, Reference = "F1", AuthorId = 1, TypeName = type, State = state, OnYou = onYou };

    private static readonly FormListRowDto[] Register =
    [
        Row("Incident", FormRecordState.AwaitingSignOff, onYou: true),
        Row("Incident", FormRecordState.Closed),
        Row("Incident", FormRecordState.Closed),
        Row("Leave", FormRecordState.AtWorker),
        Row("Leave", FormRecordState.None),
    ];

    [Theory]
    [InlineData(FormsReading.OnYou, "Incident · of 3")]               // narrower than the register: "of" all filed
    [InlineData(FormsReading.Waiting, "Incident · of 3|Leave")]       // the unfiled Leave is neither read nor counted
    [InlineData(FormsReading.Everything, "Incident|Leave")]
    public void A_reading_counts_each_type_against_all_filed(FormsReading reading, string expected) =>
        Assert.Equal(expected, string.Join("|", FormsCentreRules.Stats(Register, reading).Select(s => s.Label)));

    [Fact]
    public void The_area_opens_on_what_waits_on_the_viewer() =>
        Assert.Equal(FormsReading.Waiting, FormsCentreRules.DefaultReading(Register.Skip(1)));
}
