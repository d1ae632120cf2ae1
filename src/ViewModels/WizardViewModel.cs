/*
 * Groups the wizard's four step view models as observable properties. The constructor creates each
 * one through its parameterless constructor, so the other settings step starts with its own
 * defaults.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvroFen.ViewModels
{
    public partial class WizardViewModel : ObservableObject
    {
        [ObservableProperty] private MailboxViewModel mailboxViewModel;
        [ObservableProperty] private BackupDirViewModel backupViewModel;
        [ObservableProperty] private FilterViewModel filterViewModel;
        [ObservableProperty] private OtherSettingsViewModel otherSettingsViewModel;
        public WizardViewModel()
        {
            MailboxViewModel = new MailboxViewModel();
            BackupViewModel = new BackupDirViewModel();
            FilterViewModel = new FilterViewModel();
            OtherSettingsViewModel = new OtherSettingsViewModel();
        }
    }
}
