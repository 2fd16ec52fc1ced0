namespace Raldalio.Core.Entities.Master.Performance
{
    // One row of the daily table-size count: which table a copy of the database held, on which
    // day, how many rows it had then, and the next value its counter would hand out.
    public class PerfTableCount
    {
        /// <summary>
        /// Key of the stored count. A row stands for one table of one database on one day; nothing
        /// in this type keeps those unique.
        /// </summary>
        public long Id { get; set; }

        // The database the copy was of. Defaults to empty.
        public string DatabaseName { get; set; } = string.Empty;

        // The day the count was taken for.
        public DateTime Day { get; set; }

        // The table's name.
        public string TableName { get; set; } = string.Empty;

        // Number of rows in the table.
        public long TableRows { get; set; }

        // The next value the table would hand out, or null when the table does not count one up.
        public long? AutoIncrement { get; set; }

        // When the count was stored, in UTC.
        public DateTime TakenUtc { get; set; }
    }
}
