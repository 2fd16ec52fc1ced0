using System;

namespace Raldalio.Application.Offline.Copy
{
    /// <summary>What becomes of a field when a plan's sections are copied onto a later draft.
    ///
    /// The *knowledge* of what a copy is (this file) is kept separate from the *act* of
    /// running it, so that a field not carried forward is a recorded choice rather than
    /// a slip.</summary>
    public sealed record CopyFieldRule
    {
        /// <summary>The DTO the field is read from. Holding the type rather than a string
        /// means an entry for a class that does not exist breaks the build.</summary>
        public required Type Source { get; init; }

        /// <summary>The property read off <see cref="Source"/>.</summary>
        public required string Member { get; init; }

        /// <summary>
        /// Decides whether the field is carried onto the later draft or withheld.
        /// </summary>
        public required CopyFieldFate Fate { get; init; }

        /// <summary>The target type, where the value crosses into another DTO.</summary>
        public Type? CopyType { get; init; }

        /// <summary>The property written on the target. It need not have the same name as
        /// <see cref="Member"/>.</summary>
        public string? CopyMember { get; init; }

        /// <summary>How the value is presented when source and target types do not agree.
        /// Left empty for a mechanical copy.</summary>
        public string? Conversion { get; init; }

        /// <summary>Why a withheld field is withheld. Left null for a mechanical copy; see
        /// <see cref="IsMechanical"/>.</summary>
        public string? Reason { get; init; }

        /// <summary>Which kind of plan this field belongs to, where only some records of a
        /// section's type carry it.</summary>
        public string? ForKind { get; init; }

        /// <summary>The plan section the entry came from, where the source names one.</summary>
        public string? Section { get; init; }

        /// <summary>The gate the copied value is read for, where it is gated differently from
        /// the value it was read from. Null means the value is its own gate.</summary>
        public string? Gate { get; init; }

        /// <summary>True when the field is copied as it stands: no conversion, and the target
        /// member has the same name as the source member.</summary>
        public bool IsMechanical => Fate == CopyFieldFate.Copied
            && Conversion is null
            && CopyMember == Member;

        /// <summary>True when the field is withheld because it is worked out from the other
        /// members - carrying it to the next draft would copy the stale half of a pair.
        /// Evaluated from <see cref="Reason"/> on demand.</summary>
        public bool IsComputed => Fate == CopyFieldFate.Withheld
            && Reason == "Worked out from other members: the reader builds the DTO and it works this out again.";
    }
}
