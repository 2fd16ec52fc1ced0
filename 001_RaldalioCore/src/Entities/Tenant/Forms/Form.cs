/*
 * Abstract base shared by the request and review forms here, holding the owning user, an optional
 * client, the form type and state, DateCreated with an optional DateClosed, and creation and
 * modification stamps keyed by Guid.
 */
using Raldalio.Core.Entities.Tenant.Users;
using Raldalio.Core.Enums;

namespace Raldalio.Core.Entities.Tenant.Forms;

public abstract class Form
{
    public int Id { get; set; }
    public int UserId { get; set; }
    public User User { get; set; } = null!;
    public int? ClientId { get; set; }
    public User? Client { get; set; }
    public FormType FormType { get; set; }
    public FormState FormState { get; set; }
    public DateTime DateCreated { get; set; }
    public DateTime? DateClosed { get; set; }
    public Guid CreatedBy { get; set; }
    public DateTime CreatedAt { get; set; }
    public DateTime? ModifiedAt { get; set; }
    public Guid? ModifiedBy { get; set; }
}
