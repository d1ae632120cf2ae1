/*
 * Code-behind for a borderless export dialog. The export button checks the selections held in its
 * ExportWindowViewModel and passes them to an ExportProgressViewModel shown in a modal
 * ProgressWindow. It then reports that window's Result in a message box.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using EvroFen.ViewModels;
using EvroFen.Views;
using System;

namespace EvroFen
{
    public partial class ExportWindow : Window
    {
        public ExportWindow()
        {
            InitializeComponent();
        }

        private async void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            // If DataContext is not an ExportWindowViewModel, the click does nothing.
            var viewModel = DataContext as ExportWindowViewModel;

            if (viewModel != null)
            {
                // Each failed check shows a message and returns, so only the first problem found
                // is reported.
                if (!viewModel.IsAnyNodeChecked(viewModel.Nodes))
                {
                    await Views.MessageBox.ShowAsync(VisualRoot as Window, "Please select at least one folder to export from the folder tree.", "Message");
                    return;
                }

                if (string.IsNullOrEmpty(viewModel.DestinationPath))
                {
                    await Views.MessageBox.ShowAsync(VisualRoot as Window, "Please select a destination path.", "Message");
                    return;
                }

                // Dates are checked only when the filter is on; a null IsDateFilterChecked counts
                // as off.
                if (viewModel.IsDateFilterChecked == true)
                {
                    if (viewModel.StartDate == null || viewModel.EndDate == null)
                    {
                        await Views.MessageBox.ShowAsync(VisualRoot as Window, "Please select both start and end dates to apply date filter.", "Message");
                        return;
                    }

                    if (viewModel.StartDate > viewModel.EndDate)
                    {
                        await Views.MessageBox.ShowAsync(VisualRoot as Window, "Please select a valid date range to filter messages by date.", "Message");
                        return;
                    }
                }

                // Batch size is the first space-separated token of the selected text parsed as an
                // int, so "500 items" gives 500.
                var progressViewModel = new ExportProgressViewModel(viewModel.Nodes, viewModel.ExportFormat, viewModel.DestinationPath, int.Parse(viewModel.SelectedBatchSize.Split(' ')[0]), viewModel.IsDateFilterChecked, viewModel.StartDate, viewModel.EndDate, viewModel.SelectedConvention);

                var progressExportWindow = new ProgressWindow()
                {
                    DataContext = progressViewModel,
                };

                // Awaiting the modal dialog means Result is read only after the progress window
                // closes.
                await progressExportWindow.ShowDialog(this);

                if (progressExportWindow.Result == Helpers.Enums.DialogResult.Ok)
                {
                    await Views.MessageBox.ShowAsync(VisualRoot as Window, "Your data has been exported successfully at the specified location inside the folder named 'NordeLix'.", "Success");
                }
                else if(progressExportWindow.Result == Helpers.Enums.DialogResult.Cancel)
                {
                    await Views.MessageBox.ShowAsync(VisualRoot as Window, "Process cancelled by user.", "Message");
                }
                else
                {
                    // Any result other than Ok or Cancel is shown as an error, using the progress
                    // window's Error text.
                    await Views.MessageBox.ShowAsync(VisualRoot as Window, progressExportWindow.Error, "Error");
                }
            }
        }

        private void Border_PointerPressed(object? sender, Avalonia.Input.PointerPressedEventArgs e)
        {
            // Pressing the border starts a window drag, which lets the user move the window.
            BeginMoveDrag(e);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
