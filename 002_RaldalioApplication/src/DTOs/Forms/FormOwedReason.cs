using Raldalio.Application.Interfaces;

namespace Raldalio.Application.DTOs.Forms;

// Why a person must do something, in the order the reasons are shown over a list.
//
// A number must not be reused, because a value already out in the wild must keep
// meaning what it meant.
public enum FormOwedReason
{
    /// <summary>An event on the diary that is waiting on somebody's answer.</summary>
    Decide = 1,

    /// <summary>A doubt asked to somebody.</summary>
    Asked = 2,

    /// <summary>A doubt sent back for another look.</summary>
    SentBack = 3,

    /// <summary>Something put to somebody to do.</summary>
    Action = 4,

    /// <summary>An answer the asker has not read yet.</summary>
    Decided = 5,

    /// <summary>An answer to acknowledge.</summary>
    Acknowledge = 6,

    /// <summary>Something that needs following up.</summary>
    Following = 7,

    /// <summary>Finished off by the person it falls to.</summary>
    Done = 8,

    /// <summary>Finished off by somebody else.</summary>
    Closed = 9,
}
