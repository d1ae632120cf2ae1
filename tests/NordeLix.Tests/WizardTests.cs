using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using EvroFen;
using EvroFen.Services;
using EvroFen.ViewModels;
using EvroFen.Views;
using Xunit;

namespace NordeLix.Tests;

// Home -> Backup (the backup job wizard) and Home -> Backup Multiple Accounts, driven with the mouse
public class WizardTests
{
    // Opens the window that the Home tab's button of that text opens, over a main view in a plain window
    private static T Open<T>(string homeButton, out Window host, Account recent = null) where T : Window
    {
        var viewModel = new MainViewModel(new PSTDataService(), new SettingsService());
        if (recent != null)
            viewModel.RecentAccounts.Add(recent);
        var view = new MainView { DataContext = viewModel };
        host = new Window { Content = view };
        host.Show();
        TestApp.UseTopLevel(host);
        view.GetLogicalDescendants().OfType<Button>()
            .First(b => b.Content is StackPanel p && p.Children.OfType<TextBlock>().Any(t => t.Text == homeButton))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        var window = Ui.WaitForWindow<T>(host);
        Ui.WaitFor(() => window.IsVisible);
        return window;
    }

    // A left click in the middle of the control, as the mouse gives it
    private static void Press(Control control)
    {
        Ui.WaitFor(() => control.IsEffectivelyVisible && control.Bounds.Width > 0);
        var window = (Window)TopLevel.GetTopLevel(control)!;
        var point = control.TranslatePoint(new Point(control.Bounds.Width / 2, control.Bounds.Height / 2), window)!.Value;
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Ui.WaitFor(() => true);
    }

    private static void Type(TextBox box, string text)
    {
        Press(box);
        ((Window)TopLevel.GetTopLevel(box)!).KeyTextInput(text);
        Ui.WaitFor(() => true);
    }

    private static T Shown<T>(Visual root, Func<T, bool> which) where T : Control =>
        root.GetVisualDescendants().OfType<T>().First(c => c.IsEffectivelyVisible && which(c));

    private static Button Labelled(Visual root, string text) => Shown<Button>(root, b => Equals(b.Content, text));

    // The text of each row the grid shows, its cells joined by '|'
    private static List<string> Rows(DataGrid grid)
    {
        Ui.WaitFor(() => true);
        return grid.GetVisualDescendants().OfType<DataGridRow>().Where(r => r.IsVisible)
            .OrderBy(r => r.Index)
            .Select(r => string.Join("|", r.GetVisualDescendants().OfType<TextBlock>().Select(t => t.Text)))
            .ToList();
    }

    private static DataGrid Grid(Visual root, int index = 0) =>
        root.GetVisualDescendants().OfType<DataGrid>().Where(g => g.IsEffectivelyVisible).ElementAt(index);

    [AvaloniaFact]
    public void BackAndNextShowEachPageAndFinishCloses()
    {
        var wizard = Open<WizardWindow>("Backup", out var host);
        var closed = false;
        wizard.Closed += (_, _) => closed = true;

        Assert.False(Labelled(wizard, "Back").IsEffectivelyEnabled);
        Assert.False(Labelled(wizard, "Finish").IsEffectivelyEnabled);
        // Each page works on the wizard's own view model, the one a finished job is read from
        var job = Assert.IsType<WizardViewModel>(wizard.DataContext);
        Assert.Same(job.MailboxViewModel, Shown<MailboxWindow>(wizard, _ => true).DataContext);
        Assert.Equal("993", Shown<TextBox>(wizard, b => b.Text == "993").Text);

        // A page shown while invalid holds Next until it becomes valid
        var pages = wizard.GetLogicalDescendants().OfType<EvroFen.Views.Controls.WizardControl>().Single().Pages;
        pages[1].IsValid = false;
        Press(Labelled(wizard, "Next"));
        Assert.False(Labelled(wizard, "Next").IsEffectivelyEnabled);
        pages[1].IsValid = true;
        Ui.WaitFor(() => Labelled(wizard, "Next").IsEffectivelyEnabled);
        Assert.Same(job.BackupViewModel, Shown<BackupDirectory>(wizard, _ => true).DataContext);
        Assert.True(Shown<RadioButton>(wizard, r => Equals(r.Content, "PST")).IsChecked);

        Press(Labelled(wizard, "Next"));
        Assert.Same(job.FilterViewModel, Shown<FilterWindow>(wizard, _ => true).DataContext);
        Press(Labelled(wizard, "Back"));
        Shown<BackupDirectory>(wizard, _ => true);
        Press(Labelled(wizard, "Next"));
        Press(Labelled(wizard, "Next"));
        Assert.Same(job.OtherSettingsViewModel, Shown<OtherSettings>(wizard, _ => true).DataContext);
        Assert.False(Labelled(wizard, "Next").IsEffectivelyEnabled);

        Press(Labelled(wizard, "Finish"));
        Ui.WaitFor(() => closed);
        host.Close();
    }

    [AvaloniaFact]
    public void AMailboxAddedIsListedAndRemoveTakesItAway()
    {
        var wizard = Open<WizardWindow>("Backup", out var host);
        var page = Shown<MailboxWindow>(wizard, _ => true);
        var boxes = page.GetLogicalDescendants().OfType<TextBox>().ToList();
        Type(boxes[0], "imap.example.com");
        Type(boxes[2], "ann@example.com");

        Press(Labelled(page, "Add Mailbox"));
        var grid = Grid(page);
        Ui.WaitFor(() => Rows(grid).Count == 1);
        Assert.Equal("ann@example.com|Not Validated", Rows(grid)[0]);
        Assert.Equal("", boxes[2].Text);

        Press(grid.GetVisualDescendants().OfType<DataGridCell>().First());
        Assert.Equal(0, grid.SelectedIndex);
        Press(Labelled(page, "Remove"));
        Ui.WaitFor(() => Rows(grid).Count == 0);

        Press(Labelled(wizard, "Cancel"));
        Ui.WaitFor(() => !wizard.IsVisible);
        host.Close();
    }

    [AvaloniaFact]
    public void ADirectoryAddedIsListedWithTheChosenFormat()
    {
        var folder = Directory.CreateTempSubdirectory("nordelix-backup").FullName;
        var wizard = Open<WizardWindow>("Backup", out var host);
        Press(Labelled(wizard, "Next"));
        var page = Shown<BackupDirectory>(wizard, _ => true);

        Press(Shown<RadioButton>(page, r => Equals(r.Content, "MBOX")));
        PickerStub.NextPath = folder;
        Press(Labelled(page, "Add new backup directory"));
        Ui.WaitFor(() => Rows(Grid(page)).Count == 1);
        Assert.Equal(folder + "|mbox", Rows(Grid(page))[0]);

        Press(Labelled(wizard, "Cancel"));
        Ui.WaitFor(() => !wizard.IsVisible);
        host.Close();
    }

    [AvaloniaFact]
    public void DateRangesAndExcludedFoldersAddAndRemove()
    {
        var folder = Directory.CreateTempSubdirectory("nordelix-excluded").FullName;
        var wizard = Open<WizardWindow>("Backup", out var host);
        Press(Labelled(wizard, "Next"));
        Press(Labelled(wizard, "Next"));
        var page = Shown<FilterWindow>(wizard, _ => true);
        var dates = page.GetVisualDescendants().OfType<DatePicker>().ToList();
        var (dateAdd, folderAdd) = (Labelled(page, "Add"), page.GetVisualDescendants().OfType<Button>().Where(b => Equals(b.Content, "Add")).Last());
        var (dateRemove, folderRemove) = (Labelled(page, "Remove"), page.GetVisualDescendants().OfType<Button>().Where(b => Equals(b.Content, "Remove")).Last());
        Assert.False(dateAdd.IsEffectivelyEnabled);

        // A date range: one whose start is after its end is not added
        Press(Shown<CheckBox>(page, c => Equals(c.Content, "Add Date")));
        Assert.True(dates[0].IsEffectivelyEnabled);
        dates[0].SelectedDate = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
        dates[1].SelectedDate = new DateTimeOffset(2024, 3, 31, 0, 0, 0, TimeSpan.Zero);
        Press(dateAdd);
        Ui.WaitFor(() => Rows(Grid(page, 0)).Count == 1);
        Assert.Contains("2024", Rows(Grid(page, 0))[0]);
        dates[0].SelectedDate = new DateTimeOffset(2024, 5, 1, 0, 0, 0, TimeSpan.Zero);
        Press(dateAdd);
        Assert.Single(Rows(Grid(page, 0)));
        Press(Grid(page, 0).GetVisualDescendants().OfType<DataGridCell>().First());
        Press(dateRemove);
        Ui.WaitFor(() => Rows(Grid(page, 0)).Count == 0);

        // An excluded folder
        Press(Shown<CheckBox>(page, c => Equals(c.Content, "Add Folder")));
        PickerStub.NextPath = folder;
        Press(folderAdd);
        Ui.WaitFor(() => Rows(Grid(page, 1)).Count == 1);
        Assert.Equal(folder, Rows(Grid(page, 1))[0]);
        Press(Grid(page, 1).GetVisualDescendants().OfType<DataGridCell>().First());
        Press(folderRemove);
        Ui.WaitFor(() => Rows(Grid(page, 1)).Count == 0);

        Press(Labelled(wizard, "Cancel"));
        Ui.WaitFor(() => !wizard.IsVisible);
        host.Close();
    }

    [AvaloniaFact]
    public void OtherSettingsShowTheirDefaults()
    {
        var wizard = Open<WizardWindow>("Backup", out var host);
        for (var i = 0; i < 3; i++)
            Press(Labelled(wizard, "Next"));
        var page = Shown<OtherSettings>(wizard, _ => true);

        var combos = page.GetVisualDescendants().OfType<ComboBox>().Select(c => c.SelectedItem).ToList();
        Assert.Equal([6, 5, 5, 6, "GB"], combos);
        var boxes = page.GetVisualDescendants().OfType<TextBox>().Where(b => b.Parent is StackPanel).Select(b => b.Text).ToList();
        Assert.Equal(["30", "100"], boxes);
        Assert.Equal(1, page.GetVisualDescendants().OfType<NumericUpDown>().Single().Value);

        Press(Labelled(wizard, "Cancel"));
        Ui.WaitFor(() => !wizard.IsVisible);
        host.Close();
    }

    [AvaloniaFact]
    public void BackupMultipleAccountsShowsFormatsTakesADestinationAndADateFilter()
    {
        var folder = Directory.CreateTempSubdirectory("nordelix-destination").FullName;
        var recent = new Account { Username = "ann@example.com", Host = "imap.example.com", Port = 993 };
        var window = Open<BackupMultipleWindow>("Backup Multiple Accounts", out var host, recent);

        var grid = Grid(window);
        Ui.WaitFor(() => Rows(grid).Count == 1);
        Assert.StartsWith("ann@example.com", Rows(grid)[0]);
        var format = grid.GetVisualDescendants().OfType<ComboBox>().Single();
        Assert.Equal(["PST", "OST"], format.Items.Cast<string>());
        Assert.Equal("PST", format.SelectedItem);

        PickerStub.NextPath = folder;
        Press(Shown<Button>(window, b => ToolTip.GetTip(b) as string == "Select destination path"));
        var destination = Shown<TextBox>(window, _ => true);
        Ui.WaitFor(() => destination.Text == folder);

        var dates = window.GetVisualDescendants().OfType<DatePicker>().ToList();
        Assert.False(dates[0].IsEffectivelyEnabled);
        Press(Shown<CheckBox>(window, c => Equals(c.Content, "Date Filter")));
        Assert.True(dates[0].IsEffectivelyEnabled && dates[1].IsEffectivelyEnabled);
        dates[0].SelectedDate = new DateTimeOffset(2024, 1, 1, 0, 0, 0, TimeSpan.Zero);
        Assert.Equal(dates[0].SelectedDate, window.DataContext!.GetType().GetProperty("StartDate")!.GetValue(window.DataContext));

        Press(Labelled(window, "Cancel"));
        Ui.WaitFor(() => !window.IsVisible);
        host.Close();
    }
}
