using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.VisualTree;
using EvroFen;
using EvroFen.Helpers;
using EvroFen.Models;
using EvroFen.Services;
using EvroFen.ViewModels;
using EvroFen.Views;
using MimeKit;
using Xunit;

namespace NordeLix.Tests;

// One dovecot for the account tests: two users, three messages in each Inbox and one in Work/Reports
public sealed class AccountServer : IDisposable
{
    public const string Alice = "alice@mail.test", Bob = "bob@mail.test", Password = "secret";
    public Dovecot Dovecot { get; } = new();

    public AccountServer()
    {
        foreach (var user in new[] { Alice, Bob })
        {
            Dovecot.AddUser(user, Password);
            for (var i = 1; i <= 3; i++)
                Dovecot.Append(user, "INBOX", Message(user, $"Inbox {i}"));
            Dovecot.Append(user, "Work/Reports", Message(user, "Report"));
        }
    }

    private static MimeMessage Message(string to, string subject) => new(
        [new MailboxAddress("Sender", "sender@mail.test")], [new MailboxAddress("", to)], subject,
        new TextPart("plain") { Text = subject }) { Date = DateTimeOffset.Now };

    public Account Account(string user) => new() { Username = user, Host = Dovecot.Host, Port = Dovecot.Port };

    public void Dispose() => Dovecot.Dispose();
}

public class AccountTests(AccountServer server) : IClassFixture<AccountServer>, IDisposable
{
    private static readonly string SettingsFolder = Path.Combine(
        Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NordeLix IMAP Backup Tool");

    private static void Click(Control control) => control.RaiseEvent(new RoutedEventArgs(
        control is SplitButton ? SplitButton.ClickEvent : control is MenuItem ? MenuItem.ClickEvent : Button.ClickEvent));

    private static Button ButtonWithText(Control root, string text) => root.GetLogicalDescendants().OfType<Button>()
        .First(b => b.Content as string == text || b.GetLogicalDescendants().OfType<TextBlock>().Any(t => t.Text == text));

    // Starts from no saved accounts, trees or credentials; then saves the given ones as saved and recent accounts
    private SettingsService Settings(params string[] users)
    {
        foreach (var file in Directory.GetFiles(SettingsFolder, "*.json"))
            File.Delete(file);
        var settings = new SettingsService();
        foreach (var user in users)
        {
            CredentialHelper.SaveCredential(user, AccountServer.Password);
            settings.SaveLastOpenedAccountAsync(server.Account(user)).Wait();
        }
        settings.SaveSavedAccountsAsync(users.Select(server.Account).ToList()).Wait();
        foreach (var user in new[] { AccountServer.Alice, AccountServer.Bob }.Except(users))
            CredentialHelper.DeleteCredential(user);
        return settings;
    }

    // Other tests start from no accounts
    public void Dispose() => Settings();

    // The Home tab's Add Account split button: its main part adds, its arrow opens the account menu
    private static SplitButton AddAccountButton(MainView view) => view.GetLogicalDescendants().OfType<SplitButton>().First();

    private static (Window, MainView, MainViewModel) Host(SettingsService settings)
    {
        var model = new MainViewModel(new PSTDataService(), settings);
        var view = new MainView { DataContext = model };
        var window = new Window { Content = view };
        window.Show();
        return (window, view, model);
    }

    // The account's folders are in the view, its Inbox selected and its three messages listed
    private static void AssertAccountShown(MainView view, MainViewModel model, string user)
    {
        // Waits for the account tree to be cached and the folder loads to finish
        Ui.WaitFor(() => File.Exists(Path.Combine(SettingsFolder, user + ".json")) && model.Nodes.Count == 1
            && model.Nodes[0].Name == user && model.FilteredMessages.Count >= 3 && !model.IsLoading);
        var settled = Stopwatch.StartNew();
        Ui.WaitFor(() => settled.ElapsedMilliseconds > 1000 && !model.IsLoading);
        Assert.Equal(["INBOX", "Work"], model.Nodes[0].Nodes.Select(n => n.Name).Order());
        Assert.Equal("Work/Reports", Assert.Single(model.Nodes[0].Nodes.Single(n => n.Name == "Work").Nodes).EntryIdString);
        Assert.Equal("INBOX", model.SelectedNode.EntryIdString);
        Assert.Same(model.SelectedNode, Ui.Find<TreeView>(view, "FolderTree").SelectedItem);
        Assert.Equal(["Inbox 1", "Inbox 2", "Inbox 3"], model.FilteredMessages.Select(m => m.Subject).Order());
    }

    private static void FillAccount(AddEmailAccountWindow add, string user, string password, string host, string port)
    {
        Ui.Find<TextBox>(add, "textBoxEmail").Text = user;
        Ui.Find<TextBox>(add, "textBoxPassword").Text = password;
        Ui.Find<TextBox>(add, "imapServer").Text = host;
        Ui.Find<TextBox>(add, "imapPort").Text = port;
    }

    // A dnsmasq on 127.0.0.1 answering for mail.test alone
    private static Process StartDns(out int port)
    {
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
        var dns = Process.Start("/usr/sbin/dnsmasq", ["--no-daemon", "--no-resolv", "--no-hosts", "--bind-interfaces",
            "--listen-address=127.0.0.1", $"--port={port}", "--conf-file=/dev/null", "--pid-file",
            "--srv-host=_imap._tcp.mail.test,imap.mail.test,143", "--host-record=imap.mail.test,127.0.0.1"])!;
        for (var started = Stopwatch.StartNew(); started.Elapsed < TimeSpan.FromSeconds(10); Thread.Sleep(100))
        {
            using var probe = new TcpClient();
            try { probe.Connect("127.0.0.1", port); break; }
            catch (SocketException) { }
        }
        return dns;
    }

    [AvaloniaFact]
    public void AddAccountChecksTheFieldsFindsTheServerAndShowsTheAccountsFolders()
    {
        var (window, view, model) = Host(Settings());
        Click(AddAccountButton(view));
        var add = Ui.WaitForWindow<AddEmailAccountWindow>(window);
        var addButton = ButtonWithText(add, "Add Account");

        Click(addButton);
        Assert.Contains("Please fill in all required fields", Ui.AnswerMessageBox(window));
        FillAccount(add, AccountServer.Alice, AccountServer.Password, server.Dovecot.Host, "abc");
        Click(addButton);
        Assert.Contains("Please enter a valid port number", Ui.AnswerMessageBox(window));

        var dns = StartDns(out var dnsPort);
        var saved = Environment.GetEnvironmentVariable(ImapServerFinder.NameServerSetting);
        Environment.SetEnvironmentVariable(ImapServerFinder.NameServerSetting, $"127.0.0.1:{dnsPort}");
        try
        {
            var find = ButtonWithText(add, "Find");
            Ui.Find<TextBox>(add, "imapServer").Text = "";
            Click(find);
            Ui.WaitFor(() => Ui.Find<TextBox>(add, "imapServer").Text == "imap.mail.test");
            Ui.Find<TextBox>(add, "textBoxEmail").Text = "carol@elsewhere.test";
            Click(find);
            Assert.Contains("Failed to get IMAP Server name", Ui.AnswerMessageBox(window));
            Assert.Equal("imap.mail.test", Ui.Find<TextBox>(add, "imapServer").Text);
        }
        finally
        {
            Environment.SetEnvironmentVariable(ImapServerFinder.NameServerSetting, saved);
            dns.Kill();
            dns.WaitForExit();
        }

        FillAccount(add, AccountServer.Alice, "wrong", server.Dovecot.Host, server.Dovecot.Port.ToString());
        Click(addButton);
        Assert.Contains("Please check your username / password", Ui.AnswerMessageBox(window));
        Assert.True(add.IsVisible);

        Ui.Find<TextBox>(add, "textBoxPassword").Text = AccountServer.Password;
        Click(addButton);
        Ui.WaitFor(() => !add.IsVisible);
        AssertAccountShown(view, model, AccountServer.Alice);

        // Saved and recent account, credential and the cached tree are in the settings folder
        var reread = new SettingsService();
        Assert.Equal(AccountServer.Alice, Assert.Single(reread.GetSavedAccountsAsync().Result).Username);
        Assert.Equal(AccountServer.Alice, Assert.Single(reread.GetRecentAccountsAsync().Result).Username);
        Assert.Equal(["INBOX", "Work"], reread.LoadTree(AccountServer.Alice).Result.Nodes.Select(n => n.Name).Order());
        Assert.Equal(AccountServer.Password, CredentialHelper.GetCredential(AccountServer.Alice)?.Password);
        window.Close();
    }

    [AvaloniaFact]
    public void OpenRecentAccountLoadsItsTreeWithTheSavedCredential()
    {
        var settings = Settings(AccountServer.Bob, AccountServer.Alice);
        // A cached tree older than the server's: the server's replaces it once the account is open
        settings.SaveTree(AccountServer.Bob, new TreeNode(AccountServer.Bob, AccountServer.Bob, "", 0)
            { Nodes = { new TreeNode("INBOX", AccountServer.Bob, "INBOX", 3, "MailInboxRegular") } }).Wait();
        var (window, view, model) = Host(settings);
        var flyout = (MenuFlyout)AddAccountButton(view).Flyout!;
        flyout.ShowAt(AddAccountButton(view));
        var recent = flyout.Items.OfType<MenuItem>().First();
        Assert.Equal([AccountServer.Alice, AccountServer.Bob], recent.Items.OfType<MenuItem>().Select(i => i.Header));

        // A saved password that the server no longer takes is reported, and the account is not opened
        CredentialHelper.SaveCredential(AccountServer.Bob, "changed");
        Click(recent.Items.OfType<MenuItem>().Last());
        Assert.Contains("Please check your username / password", Ui.AnswerMessageBox(window));
        Assert.Empty(model.Nodes);

        CredentialHelper.SaveCredential(AccountServer.Bob, AccountServer.Password);
        Click(recent.Items.OfType<MenuItem>().Last());
        flyout.Hide();

        Ui.WaitForWindow<LoadWindow>(window);
        AssertAccountShown(view, model, AccountServer.Bob);
        window.Close();
    }

    [AvaloniaFact]
    public void ManageAccountsListsRemovesAddsAndOpensAccounts()
    {
        var (window, view, model) = Host(Settings(AccountServer.Alice, AccountServer.Bob));
        Click(((MenuFlyout)AddAccountButton(view).Flyout!).Items.OfType<MenuItem>().Last());
        var manage = Ui.WaitForWindow<ManageAccountWindow>(window);
        var accounts = ((ManageAccountsViewModel)manage.DataContext!).SavedAccounts;
        Button[] RowButtons(string user)
        {
            Button[] found = [];
            Ui.WaitFor(() => (found = manage.GetVisualDescendants().OfType<Button>()
                .Where(b => (b.Tag as Account)?.Username == user).ToArray()).Length == 2);
            return found; // Open, Remove
        }
        Assert.Equal([AccountServer.Alice, AccountServer.Bob], accounts.Select(a => a.Username));

        Click(RowButtons(AccountServer.Bob)[1]);
        Assert.Contains($"remove account '{AccountServer.Bob}'", Ui.AnswerMessageBox(window, ok: false));
        Assert.Equal(2, accounts.Count);
        Click(RowButtons(AccountServer.Bob)[1]);
        Ui.AnswerMessageBox(window);
        Ui.WaitFor(() => accounts.Count == 1);
        Assert.Equal(AccountServer.Alice, Assert.Single(new SettingsService().GetSavedAccountsAsync().Result).Username);
        Assert.Null(CredentialHelper.GetCredential(AccountServer.Bob));

        Click(ButtonWithText(manage, "Add Account"));
        var add = Ui.WaitForWindow<AddEmailAccountWindow>(window);
        FillAccount(add, AccountServer.Bob, AccountServer.Password, server.Dovecot.Host, server.Dovecot.Port.ToString());
        Click(ButtonWithText(add, "Add Account"));
        Ui.WaitFor(() => accounts.Count == 2);
        Assert.Equal(2, new SettingsService().GetSavedAccountsAsync().Result.Count);
        Assert.Equal(AccountServer.Password, CredentialHelper.GetCredential(AccountServer.Bob)?.Password);

        Click(RowButtons(AccountServer.Bob)[0]);
        Ui.WaitFor(() => !manage.IsVisible);
        AssertAccountShown(view, model, AccountServer.Bob);
        window.Close();
    }
}
