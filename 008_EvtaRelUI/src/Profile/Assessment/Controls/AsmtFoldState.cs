/*
 * Fold state of a section: now, done or still to do.
 */
namespace EvtaRel.UI.Profile.Assessment.Controls;

public enum AsmtFoldState
{
    Now,
    Done,
    Todo,
}
