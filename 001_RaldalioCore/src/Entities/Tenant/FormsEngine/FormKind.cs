namespace Raldalio.Core.Entities.Tenant.FormsEngine;

/// <summary>
/// A form kind: what a kind of form IS. Not a contract with the app. The app binds the fixed
/// TypeKey values; an integration may bind its own; a tenant's staff create further kinds when they
/// have a kind of form the stock set does not cover.
/// 
/// The same model serves the Hub's metadata, where it holds every form kind of every connectivity.
/// The Hub writes doc/raldalio/docs/forms-and-workflows.md for the forms client of an existing
/// individual tenant, which holds those rows too, unchanged.
/// A kind is deactivated, never deleted, your records still use it.
/// </summary>
public class FormKind
{
    public int Id { get; set; }
    /// <summary>
    /// Must stay stable, since bindings find the kind by it.
    /// </summary>
    public string TypeKey { get; set; } = ""; // stable machine key
    public string Name { get; set; } = "";
    /// <summary>
    /// A system kind's TypeKey is reserved, so a tenant kind may not take it.
    /// </summary>
    public bool IsSystem { get; set; } // shipped by the system; its TypeKey is reserved for it
    /// <summary>
    /// Deactivate rather than delete, since existing records still point at the kind.
    /// </summary>
    public bool IsActive { get; set; } = true; // deactivated, never deleted, your records still use it
    /// <summary>
    /// Next number to issue; at 3 the next form gets KIND-0003 and this becomes 4. Shared by all
    /// forms of the kind.
    /// </summary>
    public int NextNumber { get; set; } = 1; // issues the Reference numbers (KIND-0001), shared by its forms
    public DateTime CreatedAt { get; set; }
    /// <summary>
    /// Null for kinds the system shipped.
    /// </summary>
    public int? CreatedByUserId { get; set; } // null for the forms the system ships initially
}
