using System;
using System.ComponentModel.DataAnnotations;

namespace Raldalio.Core.Entities.Tenant.ToDoList
{
    /// <summary>
    /// One action taken from the to-do list: what kind of item it was
    /// (category key), the row it was about - a shift's id, a client's
    /// id, or a reference - when there is one, who did it and when.
    /// </summary>
    public class ToDoListFollowUp
    {
        public int Id { get; set; }

        /// <summary>
        /// What kind of item this was, by key.
        /// </summary>
        [MaxLength(50)]
        public string Kind { get; set; } = "";

        public int? ClientId { get; set; }

        public int? ShiftId { get; set; }

        /// <summary>
        /// Defaults to an empty string rather than null when the item has no reference.
        /// </summary>
        [MaxLength(64)]
        public string Ref { get; set; } = "";

        [MaxLength(1000)]
        public string Note { get; set; } = "";

        public int ByUserId { get; set; }

        /// <summary>
        /// ByUserId and At record who acted and when.
        /// </summary>
        public DateTime At { get; set; }
    }
}
