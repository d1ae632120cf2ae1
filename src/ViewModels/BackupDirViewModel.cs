/*
 * Collects backup target folders picked through a folder dialog. Each entry is tagged with the
 * export format selected when it was added. Changing the format later does not alter entries
 * already in the list.
 */
using System.Collections.ObjectModel;
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Avalonia.Platform.Storage;
using System;
using EvroFen.Models;
using Avalonia.Controls;

namespace EvroFen.ViewModels
{
    public partial class BackupDirViewModel : ObservableObject
    {
        public ObservableCollection<BackupInfo> BackupDirectories { get; } = new ObservableCollection<BackupInfo>();

        /// <summary>
        /// Starts as "pst" until ExportOptionChanged stores another option.
        /// </summary>
        [ObservableProperty]
        private string exportFormat = "pst";

        [RelayCommand]
        public async void AddDirectory()
        {
            // Open folder dialog using Avalonia
            var folderDialog = new OpenFolderDialog
            {
                Title = "Select Backup Folder"
            };

            // Get owner window
            var window = (Avalonia.Application.Current.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            window ??= App.TopLevel as Window; // the window the app keeps for its pickers, where there's no desktop main window

            // The dialog returns null when cancelled, and the check below then adds nothing.
            var result = await folderDialog.ShowAsync(window);
            if (!string.IsNullOrWhiteSpace(result))
            {
                // The same folder can be added more than once, because the list is not searched
                // for it first.
                BackupDirectories.Add(new BackupInfo
                {
                    Directory = result,
                    Format = this.ExportFormat
                });
            }
        }

        [RelayCommand]
        public void ExportOptionChanged(string exportOption)
        {
            ExportFormat = exportOption;
        }
    }
}
