/*
 * Holds bindable state for an add-account form: the typed credentials, a loading message, and
 * flags for loading, finding, expansion, loader visibility and saving credentials.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace EvroFen.ViewModels
{
    public partial class AddEmailAccountViewModel : ViewModelBase
    {
        [ObservableProperty]
        private string emailAddress;

        [ObservableProperty]
        private string password;

        [ObservableProperty]
        private string loadingMessage;

        [ObservableProperty]
        public bool isLoading = false;

        [ObservableProperty]
        public bool isFinding = false;

        [ObservableProperty]
        public bool isExpanded;

        [ObservableProperty]
        public bool isLoaderActive;

        /// <summary>
        /// Saving credentials starts switched on.
        /// </summary>
        [ObservableProperty]
        public bool saveCredentials = true;
    }
}
