namespace EvroFen.Models
{
    public class ScheduleInfo
    {
        public Frequency Frequency { get; set; }
        public DateTime StartTime { get; set; }
    }
}
