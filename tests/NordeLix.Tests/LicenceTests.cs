using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using EvroFen.Services;
using EvroFen.ViewModels;
using EvroFen.Views;
using Xunit;

namespace NordeLix.Tests;

public class LicenceTests
{
    private static void Click(Button button) => button.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));

    [AvaloniaFact]
    public void WithoutLicenceTheOnlineActivationIsRefusedAndTheProgramCloses()
    {
        var settings = new SettingsService();
        var window = new MainWindow { DataContext = new MainWindowViewModel(new PSTDataService(), settings) };
        var closed = false;
        window.Closed += (_, _) => closed = true;
        window.Show();

        var licenceWindow = Ui.WaitForWindow<OnlineLicenseWindow>(window);
        Ui.Find<TextBox>(licenceWindow, "serialNumberBox").Text = "AAAA-BBBB-CCCC-DDDD";
        Click(Ui.Find<Button>(licenceWindow, "activateButton"));
        Ui.WaitFor(() => Ui.Find<TextBlock>(licenceWindow, "activationMessage").Text.Contains("refused"));
        Assert.False(closed);

        licenceWindow.Close();
        Assert.Contains("can't run without valid license", Ui.AnswerMessageBox(window));
        Ui.WaitFor(() => closed);
    }
}
