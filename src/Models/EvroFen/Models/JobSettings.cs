/*
 * Groups one job's mailbox, backup, filter, schedule and other settings, and all of them stay null
 * until assigned.
 */
using Aspose.Email;
namespace EvroFen.Models.EvroFen.Models
{
    public class JobSettings
    {
        public MailboxInfo MailboxInfo { get; set; }
        public BackupInfo BackupInfo { get; set; }
        public FilterOptions FilterOptions { get; set; }
        public ScheduleInfo ScheduleInfo { get; set; }
        public OtherSettings OtherSettings { get; set; }
        
        public JobSettings()
        {
        }
    }
}
