/*
 * Records one backup run: its source mailbox, output file, counts of total, exported, skipped and
 * failed items, start and end times, and status.
 */
namespace EvroFen.Models
{
    public class BackupJob
    {
        public string Name { get; set; }
        public string SourceMailbox { get; set; }
        public string File { get; set; }
        public int TotalItems { get; set; }
        public int ExportedItems { get; set; }
        public int SkippedItems { get; set; }
        public int FailedItems { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
        public JobStatus Status { get; set; }
    }
}
