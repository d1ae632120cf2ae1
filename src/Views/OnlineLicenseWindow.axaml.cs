using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using EvroFen.ViewModels;
using TreeksLicensingLibrary2.EasyIntegration;
using static EvroFen.Helpers.Enums;

namespace EvroFen.Views;

public partial class OnlineLicenseWindow : Window
{
    private readonly TLLInterface _tlli;

    public DialogResult Result { get; private set; } = DialogResult.Cancel;

    public OnlineLicenseWindow() : this(new TLLInterface(TLLIntegrationHelper.InitChunk, TLLIntegrationHelper.PublicKey))
    {
    }

    public OnlineLicenseWindow(TLLInterface tlli)
    {
        InitializeComponent();
        DataContext = new OnlineLicenseViewModel();
        _tlli = tlli;
    }

    private void ActivateButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is OnlineLicenseViewModel viewModel)
        {
            if (_tlli.ActivateOnline(viewModel.SerialNumber, out var message))
            {
                Result = DialogResult.Ok;
                Close();
            }
            viewModel.ActvationMessage = message;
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
