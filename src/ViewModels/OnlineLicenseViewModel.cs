/*
 * Observable state for online license activation: a status message shown at the start and an empty
 * serial number.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace EvroFen.ViewModels
{
    internal partial class OnlineLicenseViewModel : ViewModelBase
    {
        [ObservableProperty] private string _actvationMessage = "Activate purchased license";
        [ObservableProperty] private string _serialNumber = "";
    }
}
