/*
 * Guards the copy field rules by reflection. Every public instance property of each source type
 * must have a rule, and every rule that copies a member must name a property that exists on its
 * copy type. Each failure is listed as Type.Member so the assertion names them all.
 */
using System.Reflection;
using Raldalio.Application.Offline.Copy;

namespace Raldalio.Tests.Application;

public class CopyFieldClassificationTests
{
    [Fact]
    public void Every_member_of_a_source_type_has_one_rule()
    {
        var missing = CopyFieldClassification.SourceTypes
            .SelectMany(type => type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => CopyFieldClassification.For(type, p.Name) is null)
                .Select(p => type.Name + "." + p.Name))
            .ToList();

        Assert.Empty(missing);
    }

    [Fact]
    public void A_copied_member_lands_on_a_member_of_its_copy_type()
    {
        var dangling = CopyFieldClassification.Rules
            .Where(r => r is { Fate: CopyFieldFate.Copied, CopyType: { } t, CopyMember: { } m } && t.GetProperty(m) is null)
            .Select(r => $"{r.Source.Name}.{r.Member} -> {r.CopyType!.Name}.{r.CopyMember}")
            .ToList();

        Assert.Empty(dangling);
    }
}
