using System.Collections.Concurrent;
using System.Reflection;
using EvtaRel.UI.Services;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Components;

/// <summary>
/// Which body component serves a flow — resolved by naming convention, because the alternative
/// is plumbing a type through every call site that opens a flow, and those call sites do not
/// know which body they opened.
/// </summary>
public static class WorkflowBodies
{
    private static readonly ConcurrentDictionary<Assembly, IReadOnlyDictionary<Type, Type>> s_byAssembly = new();

    /// <summary>The body for a flow type, or null when neither rule finds one.</summary>
    public static Type? For(Type flow)
    {
        // The attribute takes precedence over the convention, so it can override an ambiguous or
        // wrong match.
        Type? body = flow.GetCustomAttribute<WorkflowBodyAttribute>()?.Body;
        return body ?? s_byAssembly.GetOrAdd(flow.Assembly, Index).GetValueOrDefault(flow);
    }

    /// <summary>
    /// Runs once per assembly, with the result cached. A body is a concrete component whose public
    /// Flow parameter has a workflow type.
    /// </summary>
    private static IReadOnlyDictionary<Type, Type> Index(Assembly assembly) =>
        assembly.GetTypes()
            .Where(t => t is { IsClass: true, IsAbstract: false } && typeof(IComponent).IsAssignableFrom(t))
            .Select(t => (Body: t, Prop: t.GetProperty("Flow", BindingFlags.Public | BindingFlags.Instance)))
            .Where(b => b.Prop is not null
                && b.Prop!.IsDefined(typeof(ParameterAttribute))
                && typeof(WfWorkflow).IsAssignableFrom(b.Prop.PropertyType))
            .GroupBy(b => b.Prop!.PropertyType)
            .Where(g => g.Count() == 1)
            .ToDictionary(g => g.Key, g => g.Single().Body);
}

/// <summary>Ties a flow's body to the flow type, for the cases where that is not what the PropertyType rule finds.</summary>
[AttributeUsage(AttributeTargets.Class, Inherited = false)]
public sealed class WorkflowBodyAttribute : Attribute
{
    /// <summary>The body component.</summary>
    public Type Body { get; }

    /// <summary>Records the body.</summary>
    public WorkflowBodyAttribute(Type body) => Body = body;
}

/// <summary>
/// The per-window record a popped-out flow is hosted under.
/// </summary>
/// <param name="Flow">The live flow, shared by reference with the modal it left.</param>
/// <param name="Body">The resolved body component, carried here so the window neither guesses nor re-resolves.</param>
/// <param name="PoppedFrom">The invocation id the flow left from; null when there is none.</param>
public sealed record WorkflowWindowRecord(WfWorkflow Flow, Type Body, string? PoppedFrom = null) : IRecordWindowSize
{
    /// <summary>The window's width.</summary>
    public double Width => 680;
    /// <summary>The window's height.</summary>
    public double Height => 760;
}
