using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using EvroFen.ViewModels;
using TreeksLicensingLibrary2.EasyIntegration;
using static EvroFen.Helpers.Enums;

namespace EvroFen.Views;

public partial class ActivateWindow : Window
{
    private readonly TLLInterface _tlli;

    public DialogResult Result { get; private set; } = DialogResult.Cancel;

    public ActivateWindow() : this(new TLLInterface(TLLIntegrationHelper.InitChunk, TLLIntegrationHelper.PublicKey))
    {
    }

    public ActivateWindow(TLLInterface tlli)
    {
        InitializeComponent();
        DataContext = new ActivateWindowViewModel();
        _tlli = tlli;
    }

    private void ActivateButton_Click(object? sender, RoutedEventArgs e)
    {
        if (DataContext is ActivateWindowViewModel viewModel)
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
