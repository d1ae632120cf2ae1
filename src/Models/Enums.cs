/*
 * Declares two enumerations: job status values and a daily, weekly or monthly frequency.
 */
namespace EvroFen.Models
{
    public enum JobStatus
    {
        Created,
        Waiting,
        Completed
    }

    public enum Frequency
    {
        Daily,
        Weekly,
        Monthly
    }
}
