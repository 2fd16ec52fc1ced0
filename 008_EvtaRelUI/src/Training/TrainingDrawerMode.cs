namespace EvtaRel.UI.Training;

/// <summary>
/// What the training drawer is open for: a person's training, one record, certificates to attach,
/// or logging one person or a group at once.
/// </summary>
public enum TrainingDrawerMode
{
    Person = 0,
    Record = 1,
    Attach = 2,
    Bulk = 3,
}
