/*
 * Keeps editable copies of a FilterOptions object's date ranges and excluded folders for the view
 * to bind to. The constructor fills the bound collections from FilterOptions, and the add and
 * remove commands change only those collections. SaveFilters then writes the dates, ranges and
 * folders back into FilterOptions. Edits made before SaveFilters runs do not reach FilterOptions.
 */
using Avalonia;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvroFen.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;


namespace EvroFen.ViewModels
{
    public partial class FilterViewModel : ObservableObject
    {
        [ObservableProperty]
        private FilterOptions filterOptions = new();

        [ObservableProperty]
        private DateTimeOffset startDate = DateTime.Now;

        [ObservableProperty]
        private DateTimeOffset endDate = DateTime.Now;

        [ObservableProperty]
        private string folderName;

        [ObservableProperty]
        private bool isAddFolderChecked;

        [ObservableProperty]
        private ObservableCollection<DateRange> dateRanges = new();

        [ObservableProperty]
        private DateRange selectedDateRange;

        [ObservableProperty]
        private ObservableCollection<string> excludedFolders = new();

        [ObservableProperty]
        private string selectedFolder;

        public FilterViewModel()
        {
            // The new collections hold copies of the option lists, so adding or removing items
            // changes nothing in FilterOptions until SaveFilters runs.
            DateRanges = new ObservableCollection<DateRange>(FilterOptions.DateRanges);
            ExcludedFolders = new ObservableCollection<string>(FilterOptions.ExcludeFolders);
        }

        [RelayCommand]
        public void AddDateRange()
        {
            // Equal start and end dates make a one-day range; a start after the end adds nothing
            // and gives no message.
            if (StartDate <= EndDate)
            {
                var newRange = new DateRange
                {
                    From = StartDate,
                    To = EndDate
                };
                DateRanges.Add(newRange);
            }
        }

        [RelayCommand]
        public void RemoveDateRange()
        {
            // Nothing is removed if no range is selected or the selected range is no longer in the
            // list.
            if (SelectedDateRange != null && DateRanges.Contains(SelectedDateRange))
            {
                DateRanges.Remove(SelectedDateRange);
            }
        }

        [RelayCommand]
        public async void AddFolder()
        {
            var dialog = new Avalonia.Controls.OpenFolderDialog
            {
                Title = "Select Folder to Exclude"
            };

            var mainWindow = (Avalonia.Application.Current?.ApplicationLifetime as Avalonia.Controls.ApplicationLifetimes.IClassicDesktopStyleApplicationLifetime)?.MainWindow;
            mainWindow ??= App.TopLevel as Avalonia.Controls.Window; // the window the app keeps for its pickers, where there's no desktop main window
            // With neither a desktop main window nor a picker window, the command returns without
            // showing a dialog.
            if (mainWindow == null) return;

            string result = await dialog.ShowAsync(mainWindow);

            // A cancelled dialog gives null or blank and is skipped; exact-match duplicates are
            // skipped too, but the same folder with different casing is added again.
            if (!string.IsNullOrWhiteSpace(result) && !ExcludedFolders.Contains(result))
            {
                ExcludedFolders.Add(result);
            }
        }



        [RelayCommand]
        public void RemoveFolder()
        {
            if (!string.IsNullOrWhiteSpace(SelectedFolder) && ExcludedFolders.Contains(SelectedFolder))
            {
                ExcludedFolders.Remove(SelectedFolder);
            }
        }


        [RelayCommand]
        private void SaveFilters()
        {
            FilterOptions.StartDate = StartDate;
            FilterOptions.EndDate = EndDate;
            // The date filter is switched on only when at least one range exists, while the start
            // and end picker values are stored either way.
            FilterOptions.DateFilter = DateRanges.Any();
            // ToList hands FilterOptions new lists, so later edits to the bound collections stay
            // apart until the next save.
            FilterOptions.DateRanges = DateRanges.ToList();
            FilterOptions.ExcludeFolders = ExcludedFolders.ToList();
        }
    }
}
