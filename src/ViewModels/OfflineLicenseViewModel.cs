/*
 * Holds observable state for offline license activation: copy flags for the hardware ID and the
 * activation email, the email text, the hardware ID and the license file path.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace EvroFen.ViewModels
{
    internal partial class OfflineLicenseViewModel : ViewModelBase
    {
        [ObservableProperty] private bool _isHardwareIDCopied;
        [ObservableProperty] private bool _isActivationEmailCopied;
        [ObservableProperty] private string _activationEmail = "support@vendor.example";
        [ObservableProperty] private string _hardwareID = "";
        [ObservableProperty] private string _licenseFilePath = "";
    }
}
