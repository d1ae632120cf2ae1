using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform.Storage;
using EvroFen.ViewModels;
using TreeksLicensingLibrary2.EasyIntegration;
using static EvroFen.Helpers.Enums;

namespace EvroFen.Views;

public partial class OfflineLicenseWindow : Window
{
    private readonly TLLInterface _tlli;

    public DialogResult Result { get; private set; } = DialogResult.Cancel;

    public OfflineLicenseWindow() : this(new TLLInterface(TLLIntegrationHelper.InitChunk, TLLIntegrationHelper.PublicKey))
    {
    }

    public OfflineLicenseWindow(TLLInterface tlli)
    {
        InitializeComponent();
        _tlli = tlli;
        DataContext = new OfflineLicenseViewModel { HardwareID = tlli.HardwareID };
    }

    private async void CopyHardwareIDButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is OfflineLicenseViewModel viewModel && Clipboard != null)
        {
            await Clipboard.SetTextAsync(viewModel.HardwareID);
            viewModel.IsHardwareIDCopied = true;
        }
    }

    private async void CopyActivationEmailButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is OfflineLicenseViewModel viewModel && Clipboard != null)
        {
            await Clipboard.SetTextAsync(viewModel.ActivationEmail);
            viewModel.IsActivationEmailCopied = true;
        }
    }

    private async void BrowseButton_Click(object? sender, RoutedEventArgs e)
    {
        var files = await StorageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
        {
            Title = "Select license file",
            AllowMultiple = false
        });

        if (files.Count > 0 && DataContext is OfflineLicenseViewModel viewModel)
        {
            viewModel.LicenseFilePath = files[0].TryGetLocalPath() ?? Uri.UnescapeDataString(files[0].Path.AbsolutePath);
        }
    }

    private void ActivateButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is OfflineLicenseViewModel viewModel)
        {
            if (_tlli.ActivateOffline(viewModel.LicenseFilePath, out var message))
            {
                Result = DialogResult.Ok;
                Close();
            }
            activationMessage.Text = message;
        }
    }

    private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }
}
