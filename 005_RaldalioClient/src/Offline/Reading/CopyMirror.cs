using System.Collections;
using System.Collections.Concurrent;
using System.Reflection;
using Raldalio.Application.DTOs;
using Raldalio.Application.Offline.Copy;
using Raldalio.Core.Offline.Copy;

namespace Raldalio.Client.Offline.Reading;

/// <summary>
/// Builds an API DTO from a local copy by walking, in both at once, the property
/// paths that CopyFieldClassification maps from each API type to its copy type.
///
/// A copy type met inside a value is built back into the API DTO it mirrors; a
/// dictionary is rebuilt with its keys and values converted, and a sequence
/// through its element type.
/// </summary>
public static class CopyMirror
{
    /// <summary>
    /// Only public instance members take part; static or non-public properties are never filled.
    /// </summary>
    private const BindingFlags Instance = BindingFlags.Public | BindingFlags.Instance;

    /// <summary>Builds an <typeparamref name="TSource"/> from the copy that is its mirror.</summary>
    public static TSource FromTwin<TSource>(object copy) where TSource : class
    {
        ArgumentNullException.ThrowIfNull(copy);
        var copyType = copy.GetType();
        // Only the single copy of the given type is supplied; every rule for another copy type
        // finds null and is skipped.
        return (TSource)Build(typeof(TSource), t => t == copyType ? copy : null)!;
    }

    /// <summary>
    /// Builds one value of <paramref name="sourceType"/> from a copy per copy
    /// type, or null where there is none.
    /// </summary>
    /// <param name="include">
    /// Optional filter over the rules the walk will copy from: returns false to
    /// skip a rule.
    /// </param>
    public static object? Build(
        Type sourceType,
        Func<Type, object?> copyOf,
        Func<CopyFieldRule, bool>? include = null)
    {
        ArgumentNullException.ThrowIfNull(sourceType);
        ArgumentNullException.ThrowIfNull(copyOf);

        // The new instance keeps its constructor values for every property the walk does not fill.
        var target = Make(sourceType);
        Fill(target, sourceType, copyOf, include);
        return target;
    }

    /// <summary>
    /// Fills <paramref name="target"/>'s mechanical properties from the copies,
    /// leaving every other property untouched. <see cref="Build"/> runs the same
    /// walk on a new instance.
    /// </summary>
    public static void Fill(
        object target,
        Type sourceType,
        Func<Type, object?> copyOf,
        Func<CopyFieldRule, bool>? include = null)
    {
        ArgumentNullException.ThrowIfNull(target);
        ArgumentNullException.ThrowIfNull(sourceType);
        ArgumentNullException.ThrowIfNull(copyOf);

        foreach (var rule in CopyFieldClassification.ForType(sourceType))
        {
            // Only mechanical rules that name both a copy type and a copy member are filled.
            if (!rule.IsMechanical || rule.CopyType == null || rule.CopyMember == null)
                continue; // container, record-section or unmapped: not filled here

            if (include != null && !include(rule))
                continue;

            var copy = copyOf(rule.CopyType);
            if (copy == null)
                continue;

            var api = sourceType.GetProperty(rule.Member, Instance);
            var twin = rule.CopyType.GetProperty(rule.CopyMember, Instance);
            // A property with no setter, or one marked or named as never copied, keeps its current
            // value even when a rule maps it.
            if (api is null || twin is null || api.SetMethod is null || IsNever(api))
                continue;

            var value = Convert(twin.GetValue(copy), api.PropertyType);
            // Setting null on a non-nullable value type would throw, so the target keeps what it
            // had.
            if (value is null && api.PropertyType.IsValueType &&
                Nullable.GetUnderlyingType(api.PropertyType) is null)
                continue; // a null the API's value type cannot hold: left at its default

            api.SetValue(target, value);
        }
    }

    /// <summary>A property marked as never copied, or named like one.</summary>
    public static bool IsNever(MemberInfo member) =>
        NeverList.IsMarked(member) || NeverList.NameMatches(member.Name);

    // Maps every copy type to the API DTO it mirrors.
    private static readonly IReadOnlyDictionary<Type, Type> SourceOf =
        CopyFieldClassification.CopyTypes.ToDictionary(pair => pair.Value, pair => pair.Key);

    private static object? Convert(object? value, Type to)
    {
        if (value is null) return null;

        var from = value.GetType();

        // A copy type where the API declares the DTO it mirrors: build that DTO.
        if (SourceOf.TryGetValue(from, out var dto) && to.IsAssignableFrom(dto))
            return Build(dto, t => t == from ? value : null);

        // A string is enumerable in .NET but is copied whole.
        if (value is string) return value;

        // A dictionary property, with keys that may themselves be complex.
        if (DictionaryTypes(to) is { } types)
        {
            var (keyType, valueType) = types;
            // The result is always a new Dictionary, whatever dictionary interface the API
            // declares.
            var result = (IDictionary)Activator.CreateInstance(
                typeof(Dictionary<,>).MakeGenericType(keyType, valueType))!;
            foreach (var (key, entryValue) in Entries(value))
                result[Convert(key, keyType)!] = Convert(entryValue, valueType);
            return result;
        }

        // An enumerable property: rebuild through the element types.
        if (ElementType(to) is { } elementType && value is IEnumerable sequence)
        {
            // The result is always a new List, built even for an empty source.
            var result = (IList)Activator.CreateInstance(
                typeof(List<>).MakeGenericType(elementType))!;
            foreach (var element in sequence)
                result.Add(Convert(element, elementType));
            return result;
        }

        // A value that reaches here unconverted must already fit the API type; anything else means
        // the classification maps mismatched types.
        if (!to.IsInstanceOfType(value))
            throw new InvalidOperationException(
                $"The copy holds a {from.Name} where the API's {to.Name} is read: the mirror rule is broken.");

        return value;
    }

    private static (Type Key, Type Value)? DictionaryTypes(Type type)
    {
        if (!type.IsGenericType) return null;
        var definition = type.GetGenericTypeDefinition();
        if (definition != typeof(Dictionary<,>) &&
            definition != typeof(IDictionary<,>) &&
            definition != typeof(IReadOnlyDictionary<,>))
            return null;
        var arguments = type.GetGenericArguments();
        return (arguments[0], arguments[1]);
    }

    private static Type? ElementType(Type type)
    {
        // An array is not rebuilt, so it must already match the API type at the end of Convert.
        if (type.IsArray) return null; // no copy holds an array
        if (!type.IsGenericType) return null;
        var definition = type.GetGenericTypeDefinition();
        if (definition != typeof(List<>) && definition != typeof(IList<>) &&
            definition != typeof(IReadOnlyList<>) && definition != typeof(ICollection<>) &&
            definition != typeof(IReadOnlyCollection<>) && definition != typeof(IEnumerable<>))
            return null;
        return type.GetGenericArguments()[0];
    }

    private static IEnumerable<(object? Key, object? Value)> Entries(object dictionary)
    {
        if (dictionary is IDictionary typed)
        {
            foreach (DictionaryEntry entry in typed)
                yield return (entry.Key, entry.Value);
            yield break;
        }

        // A generic-only dictionary: read each pair's Key and Value.
        foreach (var item in (IEnumerable)dictionary)
        {
            var entry = item.GetType();
            // Any other sequence is read through each item's Key and Value properties; an item
            // without them makes this throw.
            yield return (entry.GetProperty("Key")!.GetValue(item), entry.GetProperty("Value")!.GetValue(item));
        }
    }

    // One constructor per source type, built once.
    private static readonly ConcurrentDictionary<Type, Func<object>> Makers = new();

    private static object Make(Type type) => Makers.GetOrAdd(type, t =>
    {
        // A type with a parameterless constructor is built through it.
        var plain = t.GetConstructor(Type.EmptyTypes);
        // A parameterless constructor wins even when a wider one exists.
        if (plain != null) return () => plain.Invoke(null);

        // Otherwise the widest public constructor, with each parameter's default.
        var widest = t.GetConstructors(Instance).OrderByDescending(c => c.GetParameters().Length).FirstOrDefault()
            ?? throw new InvalidOperationException($"{t.Name} has no public constructor.");
        // The default arguments are worked out once and then shared by every instance the cached
        // maker builds.
        var arguments = widest.GetParameters().Select(DefaultOf).ToArray();
        return () => widest.Invoke(arguments);
    })();

    private static object? DefaultOf(ParameterInfo parameter)
    {
        var type = parameter.ParameterType;
        if (parameter.HasDefaultValue)
        {
            var value = parameter.DefaultValue;
            var underlying = Nullable.GetUnderlyingType(type) ?? type;
            // A stored default for an enum parameter comes back as its underlying number, so it is
            // turned back into the enum.
            return value == null || !underlying.IsEnum ? value : Enum.ToObject(underlying, value);
        }
        // A parameter with no default gets the zero value of a value type, or null.
        return type.IsValueType ? Activator.CreateInstance(type) : null;
    }
}
