using System.Reflection;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Imap;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless.XUnit;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Styling;
using Avalonia.VisualTree;
using AvaloniaWebView;
using EvroFen;
using EvroFen.Helpers;
using EvroFen.Models;
using EvroFen.Services;
using EvroFen.ViewModels;
using EvroFen.Views;
using MimeKit;
using Xunit;

namespace NordeLix.Tests;

// One account on the local dovecot: INBOX with 45 messages (the first one HTML with a 3 KB PDF and a 40 KB text attached) and a subfolder
public sealed class ReaderMailbox : IDisposable
{
    public readonly Dovecot Server = new();
    public static readonly byte[] Report = Enumerable.Range(0, 3072).Select(i => (byte)(i * 7)).ToArray();
    public const string Html = "<p style=\"background-color: #333333\">The <b>quarterly</b> report</p>";

    public ReaderMailbox()
    {
        Server.AddUser("reader@example.test", "secret");
        for (var i = 1; i <= 45; i++)
        {
            var message = new MimeMessage { Subject = $"Message {i:00}", Date = new DateTimeOffset(2024, 1, 1, 9, 0, 0, TimeSpan.Zero).AddDays(i) };
            message.From.Add(new MailboxAddress($"Sender {i:00}", $"s{i:00}@example.test"));
            message.To.Add(new MailboxAddress("Reader", "reader@example.test"));
            var body = new BodyBuilder { TextBody = $"Plain body {i:00}" };
            if (i == 1)
            {
                body.HtmlBody = Html;
                body.Attachments.Add("report.pdf", Report, new ContentType("application", "pdf"));
                body.Attachments.Add("notes.txt", new byte[40960], new ContentType("text", "plain"));
            }
            message.Body = body.ToMessageBody();
            Server.Append("reader@example.test", "INBOX", message);
        }
        Server.Append("reader@example.test", "Projects", new MimeMessage([new MailboxAddress("A", "a@example.test")], [new MailboxAddress("B", "b@example.test")], "Plan", new TextPart("plain") { Text = "plan" }));
    }

    public void Dispose() => Server.Dispose();
}

public class MainViewTests(ReaderMailbox mailbox) : IClassFixture<ReaderMailbox>
{
    private const string Purchase = "Please purchase a suitable license to use this feature.";

    // The main view with its view model and the account open, as the add-account flow leaves it
    private (Window Window, MainView View, MainViewModel Model) OpenAccount()
    {
        App.ImapClient = new ImapClient(mailbox.Server.Host, mailbox.Server.Port, "reader@example.test", "secret") { SecurityOptions = SecurityOptions.Auto };
        Assert.True(App.ImapClient.ValidateCredentials());
        var model = new MainViewModel(new PSTDataService(), new SettingsService());
        var view = new MainView { DataContext = model };
        var window = new Window { Content = view, Width = 1200, Height = 700 };
        window.Show();
        TestApp.UseTopLevel(window);
        var tree = ImapHelper.PopulateTreeAsync(App.ImapClient);
        Ui.WaitFor(() => tree.IsCompleted);
        model.ImapClient = App.ImapClient;
        var populated = model.PopulateTree(tree.Result);
        Ui.WaitFor(() => populated.IsCompleted && !model.IsLoading && model.FilteredMessages.Count == 20);
        return (window, view, model);
    }

    private static void Invoke(MainView view, string handler, object parameter) =>
        typeof(MainView).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance)!
            .Invoke(view, [new MenuItem { CommandParameter = parameter }, new RoutedEventArgs()]);

    private static void SelectFirstMessage(MainViewModel model) =>
        Ui.WaitFor(() => model.SelectedMessage?.Subject == "Message 01" && model.Attachments.Count == 2);

    [AvaloniaFact]
    public void SelectingAFolderListsTwentyMessagesAndScrollingListsTheRestOnce()
    {
        var (window, view, model) = OpenAccount();
        Assert.Equal("INBOX", model.SelectedNode.Name);
        Assert.Contains(model.Nodes[0].Nodes, n => n.Name == "Projects" && n.Count == 1);
        Assert.Equal(Enumerable.Range(1, 20).Select(i => $"Message {i:00}"), model.FilteredMessages.Select(m => m.Subject));

        var list = Ui.Find<ListBox>(view, "ListView");
        Ui.WaitFor(() => list.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == "Sender 01"));
        var scroller = list.GetVisualDescendants().OfType<ScrollViewer>().First();
        for (var pages = 0; model.FilteredMessages.Count < 45 && pages < 5; pages++)
        {
            var count = model.FilteredMessages.Count;
            scroller.Offset = new Vector(0, scroller.Extent.Height);
            Ui.WaitFor(() => model.FilteredMessages.Count > count && !model.IsLoading);
        }
        Assert.Equal(Enumerable.Range(1, 45).Select(i => $"Message {i:00}"), model.FilteredMessages.Select(m => m.Subject));
        window.Close();
    }

    [AvaloniaFact]
    public void SelectingAMessageShowsItsBodySenderDateAndAttachments()
    {
        var (window, view, model) = OpenAccount();
        SelectFirstMessage(model);
        var preview = view.GetLogicalDescendants().OfType<WebView>().First();
        Ui.WaitFor(() => preview.HtmlContent == ReaderMailbox.Html);
        Assert.Equal("Sender 01 <s01@example.test>", model.SelectedMessage.DisplayFrom);
        Assert.Equal("2 Jan 2024", model.SelectedMessage.Date);
        Assert.Equal(["report.pdf", "notes.txt"], model.Attachments.Select(a => a.LongFileName));
        string[] cards = ["report.pdf", "3 KB", "notes.txt", "40 KB"];
        Ui.WaitFor(() => cards.All(text => view.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == text)));

        // Without HTML the text body shows; in the dark theme the body and the avatars are re-coloured,
        // and a second reading shows the attachments again
        var list = Ui.Find<ListBox>(view, "ListView");
        var avatar = list.GetVisualDescendants().OfType<Border>().First(b => b.Child is TextBlock t && t.Text == model.FilteredMessages[0].Initials);
        var lightBrush = avatar.Background;
        list.SelectedIndex = 1;
        Ui.WaitFor(() => preview.HtmlContent?.Contains("Plain body 02") == true && model.Attachments.Count == 0);
        Application.Current!.RequestedThemeVariant = ThemeVariant.Dark;
        Ui.WaitFor(() => avatar.Background != lightBrush);
        list.SelectedIndex = 0;
        Ui.WaitFor(() => preview.HtmlContent?.Contains("quarterly") == true && preview.HtmlContent.Contains("background-color"));
        Assert.Contains("style=\"background-color: #333333\"", preview.HtmlContent);
        Ui.WaitFor(() => cards.All(text => view.GetVisualDescendants().OfType<TextBlock>().Any(t => t.Text == text)));
        Application.Current.RequestedThemeVariant = ThemeVariant.Default;
        window.Close();
    }

    [AvaloniaFact]
    public void InADemoAttachmentsMessagesAndPrintingAskForALicence()
    {
        var (window, view, model) = OpenAccount();
        SelectFirstMessage(model);
        PickerStub.NextPath = Path.Combine(Directory.CreateTempSubdirectory().FullName, "demo.eml");
        foreach (var (handler, parameter) in new (string, object)[]
                 {
                     ("OpenAttachment_Click", model.Attachments[0]), ("SaveAttachment_Click", model.Attachments[0]),
                     ("SaveMessage_Click", model.SelectedMessage), ("PrintMessage_Click", model.SelectedMessage)
                 })
        {
            Invoke(view, handler, parameter);
            Assert.Equal(Purchase, Ui.AnswerMessageBox(window).Split('\n')[0]);
        }
        Assert.False(File.Exists(PickerStub.NextPath));
        window.Close();
    }

    [AvaloniaFact]
    public void WithALicenceAttachmentsAndMessagesAreSavedAndPrinted()
    {
        var (window, view, model) = OpenAccount();
        view.IsDemo = false;
        SelectFirstMessage(model);
        var folder = Directory.CreateTempSubdirectory().FullName;

        PickerStub.NextPath = Path.Combine(folder, "report.pdf");
        Invoke(view, "SaveAttachment_Click", model.Attachments[0]);
        Ui.WaitFor(() => File.Exists(PickerStub.NextPath) && new FileInfo(PickerStub.NextPath).Length == ReaderMailbox.Report.Length);
        Assert.Equal(ReaderMailbox.Report, File.ReadAllBytes(PickerStub.NextPath));

        foreach (var extension in new[] { ".eml", ".emlx", ".msg", ".html", ".mhtml", ".oft" })
        {
            PickerStub.NextPath = Path.Combine(folder, "saved" + extension);
            Invoke(view, "SaveMessage_Click", model.SelectedMessage);
            Ui.WaitFor(() => File.Exists(PickerStub.NextPath) && new FileInfo(PickerStub.NextPath).Length > 0);
        }
        Assert.Equal("Message 01", MimeMessage.Load(Path.Combine(folder, "saved.eml")).Subject);
        Assert.Equal("Message 01", MimeMessage.Load(Path.Combine(folder, "saved.mhtml")).Subject);
        Assert.Contains("quarterly", File.ReadAllText(Path.Combine(folder, "saved.html")));
        Assert.Contains("Subject: Message 01", File.ReadAllText(Path.Combine(folder, "saved.emlx")));
        Assert.Equal(0xE011CFD0u, BitConverter.ToUInt32(File.ReadAllBytes(Path.Combine(folder, "saved.msg")), 0));
        Assert.Equal(0xE011CFD0u, BitConverter.ToUInt32(File.ReadAllBytes(Path.Combine(folder, "saved.oft")), 0));

        // A write that fails, and a message gone from the server since it was listed, are reported
        PickerStub.NextPath = Path.Combine(folder, "missing", "report.pdf");
        Invoke(view, "SaveAttachment_Click", model.Attachments[0]);
        Assert.Contains("missing", Ui.AnswerMessageBox(window));
        PickerStub.NextPath = Path.Combine(folder, "gone.eml");
        model.FilteredMessages[1].UniqueId = "9999";
        Invoke(view, "SaveMessage_Click", model.FilteredMessages[1]);
        Assert.Contains("9999", Ui.AnswerMessageBox(window));

        Invoke(view, "PrintMessage_Click", model.SelectedMessage);
        Ui.WaitFor(() => model.MailViewer.HtmlContent == ReaderMailbox.Html);
        Assert.Empty(window.OwnedWindows);
        window.Close();
    }
}
