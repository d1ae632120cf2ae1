/*
 * Backs the export options window: it holds the folder tree and lets the user pick format, file
 * naming convention, batch size, destination folder and date range. The constructor gives each
 * choice a default, and IsAnyNodeChecked lets callers confirm a folder is selected before
 * exporting.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvroFen.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

namespace EvroFen.ViewModels
{
    public partial class ExportWindowViewModel : ViewModelBase
    {
        public ObservableCollection<string> BatchSize { get; set; }
        public ObservableCollection<TreeNode> Nodes { get; set; }
        [ObservableProperty]
        private string selectedBatchSize;
        [ObservableProperty]
        private bool isDateFilterChecked;
        [ObservableProperty]
        private DateTimeOffset? startDate;
        [ObservableProperty]
        private DateTimeOffset? endDate;
        [ObservableProperty]
        public string exportFormat;
        [ObservableProperty]
        public string selectedConvention;
        [ObservableProperty]
        public string destinationPath;

        public List<string> NameFormats { get; set; }

        public ExportWindowViewModel(ObservableCollection<TreeNode> nodes)
        {
            Nodes = nodes;
            ExportFormat = "pst";
            NameFormats = new List<string> { "Subject", "Subject+Date(YYYY-MM-DD)", "Subject+Date(DD-MM-YYYY)", "Date(YYYY-MM-DD)+Subject", "From+Subject+Date(DD-MM-YYYY)", "From+Subject+Date(YYYY-MM-DD)", "Date(DD-MM-YYYY)+From+Subject", "Date(YYYY-MM-DD)+From+Subject", "Unique Id" };
            SelectedConvention = NameFormats[0];
            // Entries are display strings, some carrying a speed label, so SelectedBatchSize is
            // text; the first, "500 (fast)", is the default.
            BatchSize = new ObservableCollection<string> { "500 (fast)", "400", "300", "200", "100", "50", "10", "5 (slow)" };
            SelectedBatchSize = BatchSize[0];
        }
        [RelayCommand]
        public async void DestinationPathFolder()
        {
            var dialog = new OpenFolderDialog();
            // A temporary Window owns the dialog and is closed once it returns; cancelling leaves
            // DestinationPath as it was.
            var owner = new Window();
            var result = await dialog.ShowAsync(owner);
            owner.Close();

            if (!string.IsNullOrEmpty(result))
            {
                DestinationPath = result;
            }
        }
        [RelayCommand]
        public void ExportOptionChanged(string exportOption)
        {
            // Takes the command parameter from the view and replaces the "pst" default set in the
            // constructor.
            ExportFormat = exportOption;
        }
        public bool IsAnyNodeChecked(ObservableCollection<TreeNode> nodes)
        {
            // Searches depth first: a node counts if it or any descendant is checked, so a tree
            // whose only checked item is a grandchild returns true; an empty collection returns
            // false.
            return nodes.Any(node => node.IsChecked || IsAnyNodeChecked(node.Nodes));
        }
    }
}
