/*
 * Finds members that must never be held in an offline copy. Violations walks every type reachable
 * from a root through its public instance properties and fields. It reports each member that
 * carries the marker, on the member or on a matching record constructor parameter, or whose name
 * matches the pattern. Reached decides which member types are walked further: it unwraps arrays
 * and generic arguments and stops at enums, primitives, generic parameters and types in System or
 * Microsoft namespaces.
 */
using System.Reflection;
using System.Text.RegularExpressions;

namespace Raldalio.Core.Offline.Copy;

/// <summary>
/// Marks a member whose value must never be held in an offline copy.
/// </summary>
[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field | AttributeTargets.Parameter, Inherited = true, AllowMultiple = false)]
public sealed class NeverOfflineAttribute : Attribute
{
}

/// <summary>
/// The members that must never go offline: those marked <see cref="NeverOfflineAttribute"/>, and those
/// whose name matches <see cref="NamePattern"/>.
/// </summary>
public static class NeverList
{
    /// <summary>
    /// The pattern has no anchors and is matched ignoring case, so a name matches when any
    /// alternative appears anywhere in it. For example, "BankAccount" matches on "bank" and
    /// "ThirdParty" matches on "ird".
    /// </summary>
    public const string NamePattern = "bank|ird|kiwisaver|taxcode|police|passport|licen[cs]e|visa|accesscode";

    private static readonly Regex Name = new(NamePattern, RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant);

    public static bool NameMatches(string? memberName) => memberName is not null && Name.IsMatch(memberName);

    /// <summary>
    /// The attribute is also looked up on inherited declarations, and for record properties it is
    /// looked up on the constructor parameter.
    /// </summary>
    public static bool IsMarked(MemberInfo member) => member.IsDefined(typeof(NeverOfflineAttribute), true) || IsMarkedParameter(member);

    // A positional record parameter carries the marker on the constructor parameter, not the property.
    private static bool IsMarkedParameter(MemberInfo member) =>
        member is PropertyInfo property && property.DeclaringType is { } declaring &&
        declaring.GetConstructors(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
            .SelectMany(constructor => constructor.GetParameters())
            .Any(parameter => parameter.Name == property.Name && parameter.ParameterType == property.PropertyType
                && parameter.IsDefined(typeof(NeverOfflineAttribute), false));

    /// <summary>
    /// Every public instance property and field reachable from <paramref name="root"/> that is marked or
    /// whose name matches, as "Type.Member", in ordinal order.
    /// </summary>
    public static IReadOnlyList<string> Violations(Type root)
    {
        ArgumentNullException.ThrowIfNull(root);
        // A sorted set with ordinal comparison, so a member reached through two paths is reported
        // once and the result comes out in ordinal order.
        var found = new SortedSet<string>(StringComparer.Ordinal);
        // A type can be pushed more than once. Checking it when it is popped stops a cycle, such
        // as a type holding a list of itself, from looping forever.
        var seen = new HashSet<Type>();
        var pending = new Stack<Type>();
        pending.Push(root);
        while (pending.Count > 0)
        {
            var type = pending.Pop();
            if (!seen.Add(type))
            {
                continue;
            }
            var members = type.GetProperties(BindingFlags.Instance | BindingFlags.Public).Cast<MemberInfo>()
                .Concat(type.GetFields(BindingFlags.Instance | BindingFlags.Public));
            foreach (var member in members)
            {
                if (IsMarked(member) || NameMatches(member.Name))
                {
                    // Type.Name is used, so a generic type reports as, for example,
                    // "Box`1.Secret".
                    found.Add(type.Name + "." + member.Name);
                }
                var memberType = member is PropertyInfo property ? property.PropertyType : ((FieldInfo)member).FieldType;
                foreach (var reached in Reached(memberType))
                {
                    pending.Push(reached);
                }
            }
        }
        return found.ToList();
    }

    /// <summary>
    /// An array yields its element's types, so a jagged int array yields nothing. A generic type
    /// yields its arguments and then itself, unless a later check stops it. For example,
    /// List&lt;Person&gt; yields Person but not the List, while a Box&lt;Person&gt; from this
    /// code's namespace yields both.
    /// </summary>
    private static IEnumerable<Type> Reached(Type type)
    {
        if (type.IsArray)
        {
            foreach (var element in Reached(type.GetElementType()!))
            {
                yield return element;
            }
            yield break;
        }
        if (type.IsGenericType)
        {
            foreach (var argument in type.GetGenericArguments())
            {
                foreach (var reached in Reached(argument))
                {
                    yield return reached;
                }
            }
        }
        if (type.IsEnum || type.IsPrimitive || type.IsGenericParameter)
        {
            yield break;
        }
        var ns = type.Namespace ?? string.Empty;
        // Types such as string, Guid, DateTime and collections are not walked into.
        if (ns.StartsWith("System", StringComparison.Ordinal) || ns.StartsWith("Microsoft", StringComparison.Ordinal))
        {
            yield break;
        }
        yield return type;
    }
}
