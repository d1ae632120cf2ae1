using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using System.Reflection;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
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

    [AvaloniaFact]
    public void ActivateOfflineActivationAndAboutOpenFromTheMainViewAndActivationsAreRefused()
    {
        var window = new MainWindow { DataContext = new MainWindowViewModel(new PSTDataService(), new SettingsService()) };
        window.Show();
        var licenceWindow = Ui.WaitForWindow<OnlineLicenseWindow>(window);
        var view = window.GetLogicalDescendants().OfType<MainView>().Single();
        void Open(string handler) => typeof(MainView).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(view, [new Button(), new RoutedEventArgs()]);

        Open("ActivateButton_Click");
        var activate = Ui.WaitForWindow<ActivateWindow>(window);
        Ui.Find<TextBox>(activate, "serialNumberBox").Text = "AAAA-BBBB";
        Click(Ui.Find<Button>(activate, "activateButton"));
        Assert.Contains("refused", Ui.Find<TextBlock>(activate, "activationMessage").Text);
        activate.Close();

        Open("OfflineActivationButton_Click");
        var offline = Ui.WaitForWindow<OfflineLicenseWindow>(window);
        Assert.Matches("^[0-9A-F]{4}(-[0-9A-F]{4}){4}$", Ui.Find<TextBox>(offline, "hardwareIdBox").Text);
        Ui.Find<TextBox>(offline, "licenseFileBox").Text = "/tmp/licence.lic";
        Click(Ui.Find<Button>(offline, "activateButton"));
        Assert.Contains("refused", Ui.Find<TextBlock>(offline, "activationMessage").Text);
        offline.Close();

        Open("AboutButton_Click");
        var about = Ui.WaitForWindow<AboutWindow>(window);
        var texts = about.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text).ToList();
        Assert.Contains("NordeLix IMAP Backup Tool", texts);
        Assert.All(new[] { "websiteButton", "salesButton", "supportButton" }, name => Assert.NotNull(Ui.Find<Button>(about, name).Command));
        about.Close();

        Assert.True(window.IsVisible);
        licenceWindow.Close();
        Ui.AnswerMessageBox(window);
    }
}
