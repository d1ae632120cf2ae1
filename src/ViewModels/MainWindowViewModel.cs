/*
 * Top-level window view model holding the PST file path, a demo flag and the mail view. The mail
 * view is built from the same PST data and settings services this view model receives, so both
 * work against shared service instances.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using EvroFen.Helpers;
using EvroFen.Services;
using CredentialManagement;

namespace EvroFen.ViewModels
{
    public partial class MainWindowViewModel : ViewModelBase
    {
        private readonly IPSTDataService _pstDataService;

        private readonly ISettingsService _settingsService;
        [ObservableProperty] private string _pstFilePath;

        [ObservableProperty] private bool _isDemo;

        [ObservableProperty] public MainViewModel _mailView;

        public MainWindowViewModel(IPSTDataService pstDataService, ISettingsService settingsService)
        {
            _pstFilePath = "";
            _pstDataService = pstDataService;
            _settingsService = settingsService;
            MailView = new MainViewModel(pstDataService, settingsService);
        }
    }
}
