using Raldalio.Core.Switches;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Raldalio.Core.Replay
{
    /// <summary>
    /// One replay <i>family</i>: the unit the offline replay engine, the shell queue and (Slice 8) the
    /// rolling upgrader reason about. This record is the SHARED CONTRACT — the Android replay engine
    /// (Raldalio v4 future) mirrors it, so these names, switch keys and receipt tables are FROZEN.
    /// </summary>
    /// <remarks>
    /// Slice 1 ships notes. The other two receipt-bearing families register here as their own relays
    /// reach parity (<b>f08</b>): assessments are idempotent by row id so they carry no receipts (∴ no
    /// receipt Table); journal requests already have real server stamps. A family's engine runs only
    /// while its <see cref="Switch"/> is on; a switch with no engine behind it is a no-op, never an error.
    /// </remarks>
    public sealed record ReplayFamily(string Name, string Category, SwitchKey Switch, string? Table, int SchemaVersion);
    /// <summary>The three replay families. Their names are wire-facing and also appear in switch keys.</summary>
    public static class ReplayFamilies
    {
        /// <summary>
        /// The lower-case name is what reaches the wire and switch keys; Named matches it
        /// case-insensitively, so two families must never differ only by case.
        /// </summary>
        public const string NotesName = "notes";
        public const string AssessmentsName = "assessments";
        public const string JournalsName = "journals";
        /// <summary>The transactional-outbox table the journals family drains. Frozen with the receipt
        /// schema: the Android replay engine mirrors <b>both</b> this name and <see cref="ReceiptsTable"/>.</summary>
        public const string JournalRequestsTable = "plan_journal_requests";
        /// <summary>The per-client receipt ledger, shared by every receipt-bearing family.</summary>
        public const string ReceiptsTable = "client_requests";
        /// <summary>The offline-epoch fence table (<c>0054_offline_epoch.sql</c>).</summary>
        public const string EpochTable = "offline_epoch";
        /// <summary>The notes family.</summary>
        public static readonly ReplayFamily Notes = new(NotesName, "A", ReplaySwitches.NoteReceipts, ReceiptsTable, SchemaVersion: 1);
        /// <summary>The assessments family. Idempotent by row id, so NO receipt <c>Table</c>: the engine's
        /// terminal outcomes are decided by the base check (<c>on_base_remote</c> = Conflict), not dedup.</summary>
        public static readonly ReplayFamily Assessments = new(AssessmentsName, "M", ReplaySwitches.AssessmentBaseCheck, Table: null, SchemaVersion: 1);
        /// <summary>The journals family (<c>PLAN_PATCH</c> outbox rows — free text, diagrams, question tick-offs): a receipt-keyed family that adopts the REAL stamps 0026 already put on every
        /// journal table. Nothing new on the server: only a switch registration (f08).</summary>
        public static readonly ReplayFamily Journals = new(JournalsName, "A", ReplaySwitches.JournalReplay, Table: JournalRequestsTable, SchemaVersion: 1);
        /// <summary>
        /// The order is Notes, Assessments, Journals, and Named returns the first match, so a
        /// duplicate name would hide every later family.
        /// </summary>
        public static IReadOnlyList<ReplayFamily> All { get; } = [Notes, Assessments, Journals];
        /// <summary>The family with this name, case-insensitively; null when there is no such family.</summary>
        public static ReplayFamily? Named(string name) => All.FirstOrDefault(f => string.Equals(f.Name, name, StringComparison.OrdinalIgnoreCase));
    }
}
