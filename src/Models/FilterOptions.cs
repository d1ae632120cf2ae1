/*
 * Holds message filter settings: start and end dates, a date-filter switch, extra date ranges and
 * folder names to exclude.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EvroFen.ViewModels;

namespace EvroFen.Models
{
    public partial class FilterOptions : ViewModelBase
    {
        public DateTimeOffset StartDate { get; set; }
        public DateTimeOffset EndDate { get; set; }
        /// <summary>
        /// The toolkit's source generator turns this field into an observable DateFilter property.
        /// </summary>
        [ObservableProperty]
        public bool dateFilter=false;

        public List<DateRange> DateRanges { get; set; } = new();
        public List<string> ExcludeFolders { get; set; } = new();
        }

    public class DateRange
    {
        public DateTimeOffset From { get; set; }
        public DateTimeOffset To { get; set; }
    }
}
