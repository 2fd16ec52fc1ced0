/*
 * Checks that AuditEntry's template-args JSON reads back as a dictionary of strings.
 */
using System.Text.Json;
using ValraNix.Audit.Models;

namespace Raldalio.Tests.Audit;

public class AuditEntryTests
{
    [Fact]
    public void Template_args_holding_a_number_read_back_as_a_dictionary()
    {
        var entry = new AuditEntry { TemplateArgs = JsonSerializer.Serialize(new { Name = "Ann", Count = 3 }) };

        var args = entry.GetTemplateArgsAsDictionary();

        Assert.Equal("Ann", args!["Name"]);
        // Count was serialised as the JSON number 3 and reads back as the string "3".
        Assert.Equal("3", args["Count"]);
    }
}
