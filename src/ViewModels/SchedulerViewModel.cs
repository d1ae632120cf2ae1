/*
 * View model with only an empty constructor, deriving ViewModelBase for change notification.
 */
namespace EvroFen.ViewModels
{
    public class SchedulerViewModel : ViewModelBase
    {
        public SchedulerViewModel()
        {

        }
    }
}
