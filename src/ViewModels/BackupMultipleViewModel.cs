/*
 * Holds the options for backing up several accounts at once: destination folder, output format
 * (PST or OST) and an optional date range. The annotated fields become generated bindable
 * properties, and the folder command fills DestinationPath from a picker.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvroFen.Models;
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
namespace EvroFen.ViewModels
{
    internal partial class BackupMultipleViewModel : ViewModelBase
    {
        [ObservableProperty]
        private string destinationPath;
        [ObservableProperty]
        private string selectedFormat;
        [ObservableProperty]
        private bool isDateFilterChecked;
        [ObservableProperty]
        private DateTimeOffset? startDate;
        [ObservableProperty]
        private DateTimeOffset? endDate;

        public List<string> FormatType { get; set; }

        // The accounts to back up, one row each: the main view's recent accounts
        public IEnumerable<EvroFen.Services.Account> Accounts { get; set; }

        public BackupMultipleViewModel()
        {
            FormatType = new List<string> { "PST", "OST" };
            // Starts on the first entry, PST, so a format is selected before the user chooses one.
            SelectedFormat = FormatType.FirstOrDefault();
        }

        [RelayCommand]
        public async void DestinationPathFolder()
        {
            var dialog = new OpenFolderDialog();
            var owner = new Window();
            // A throwaway Window owns the dialog and is closed once it returns; a cancelled or
            // empty pick leaves DestinationPath unchanged.
            var result = await dialog.ShowAsync(owner);
            owner.Close();

            if (!string.IsNullOrEmpty(result))
            {
                DestinationPath = result;
            }
        }
    }
}
