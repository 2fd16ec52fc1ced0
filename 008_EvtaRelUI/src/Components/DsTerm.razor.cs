using System;
using Raldalio.Client.Words;
using Microsoft.AspNetCore.Components;

namespace EvtaRel.UI.Components;

/// <summary>
/// A product term, dotted: readable, and defined where it stands. The dot is the signal that
/// the word means something more exact here - <see cref="Terms"/> - with the gloss one
/// <em>click</em> away, in a real popover that sits over the word and above anything it
/// abuts. Built to stand inline in running text.
/// </summary>
public partial class DsTerm : ComponentBase
{
    /// <summary>
    /// Each instance gets its own id from eight hex characters of a new Guid, tying its button to
    /// its own popover through popovertarget and aria-describedby, so several terms on one page do
    /// not open each other's card.
    /// </summary>
    private readonly string _id = "ds-term-" + Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// A null or empty Text falls back to the term's own word.
    /// </summary>
    private string Shown => Text is { Length: > 0 } text ? text : Of.Word;

    /// <summary>The term itself. Required.</summary>
    [Parameter, EditorRequired] public Term Of { get; set; } = Terms.Shift;

    /// <summary>What the dot holds, when it should not be the word's own spelling.</summary>
    [Parameter] public string Text { get; set; }
}
