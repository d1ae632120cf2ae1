/*
 * Holds two bindable strings for an activation window: a prompt message and the entered serial
 * number.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvroFen.ViewModels
{
    internal partial class ActivateWindowViewModel : ViewModelBase
    {
        [ObservableProperty]
        private string _actvationMessage = "Activate purchased license";

        [ObservableProperty]
        private string _serialNumber = "";
    }
}
