using System;

namespace Raldalio.Core.Offline.Sealing;

/// <summary>
/// What became of an attempt to open a sealed file.
/// </summary>
/// <remarks>
/// A result rather than an exception, because thrown errors are only for what a caller has
/// promised is impossible, and a file being gone, short or somebody else's tampering is
/// promised to happen to people. The reason is kept so that a place in the interface can still
/// say which it was, without that being the thing the caller switches on.
/// </remarks>
public sealed class SealResult<T>
{
    private readonly T? _value;

    private SealResult(T? value, SealFailure? failure, string detail)
    {
        _value = value;
        Failure = failure;
        Detail = detail;
    }

    /// <summary>True when there is a value rather than a reason.</summary>
    public bool Succeeded => Failure is null;

    /// <summary>What would let a caller decide what to do, when there is no value.</summary>
    public SealFailure? Failure { get; }

    /// <summary>Which, in words, for a diagnostic rather than for branching on.</summary>
    public string Detail { get; }

    /// <summary>The value, which may be null when <typeparamref name="T"/> allows it.</summary>
    public T? Value => Succeeded
        ? _value
        : throw new InvalidOperationException($"Nothing opened ({Failure}): {Detail}");

    /// <param name="value">The value a success carries, which may be null when <typeparamref name="T"/> allows it.</param>
    public static SealResult<T> Ok(T? value) => new(value, null, string.Empty);

    /// <summary>
    /// Detail is for diagnostics; callers branch on the failure kind instead.
    /// </summary>
    public static SealResult<T> Fail(SealFailure failure, string detail) =>
        new(default, failure, detail);

    /// <summary>
    /// Carries a failure to a result of another type, as Open does with a failed header; calling it
    /// on a success throws rather than losing the value.
    /// </summary>
    public SealResult<TOther> FailAs<TOther>() =>
        Succeeded ? throw new InvalidOperationException("Only a failure can be carried across.") : SealResult<TOther>.Fail(Failure!.Value, Detail);
}
