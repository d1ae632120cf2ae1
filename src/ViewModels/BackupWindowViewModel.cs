/*
 * Empty view model for the backup window, adding nothing to ViewModelBase.
 */
namespace EvroFen.ViewModels
{
    internal class BackupWindowViewModel : ViewModelBase
    {
    }
}
