/*
 * Bindable loading-window state: a status message and a flag for whether loading is underway.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

namespace EvroFen.ViewModels
{
    internal partial class LoadWindowViewModel : ViewModelBase
    {

        [ObservableProperty]
        private string loadMessage;

        [ObservableProperty]
        private bool isLoading;

    }
}
