using System.Collections.ObjectModel;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Storage.Pst;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.LogicalTree;
using EvroFen;
using EvroFen.Helpers;
using EvroFen.Models;
using EvroFen.ViewModels;
using MimeKit;
using Xunit;

namespace NordeLix.Tests;

// One dovecot account for the export tests: INBOX (25 messages over five dates, one with an attachment) with a
// subfolder, a Sent folder whose sent dates differ from the delivery dates, and Projects with a subfolder Reports.
public sealed class ExportAccount : IDisposable
{
    public const string User = "alice@example.com";
    public const string Sender = "bob@example.com";
    private const string Password = "secret";
    public static readonly DateTimeOffset[] InboxDates = [Noon(2024, 1, 10), Noon(2024, 2, 10), Noon(2024, 3, 10), Noon(2024, 4, 10), Noon(2024, 5, 10)];

    public ExportAccount()
    {
        Server.AddUser(User, Password);
        for (var i = 1; i <= 25; i++)
            Server.Append(User, "INBOX", Message(InboxSubject(i), InboxDate(i), i == 7 ? "report.txt" : null));
        Server.Append(User, "INBOX/Sub", Message("Sub message 1", Noon(2024, 3, 15)));
        Server.Append(User, "INBOX/Sub", Message("Sub message 2", Noon(2024, 6, 1)));
        Server.Append(User, "INBOX/Sub", Message("Sub message 3", Noon(2024, 6, 2)));
        // Sent: the Date header is when it was sent, the internal date when it was stored
        Server.Append(User, "Sent", Message("Sent in range", Noon(2024, 3, 5)), internalDate: Noon(2024, 7, 1));
        Server.Append(User, "Sent", Message("Sent before range", Noon(2024, 1, 5)), internalDate: Noon(2024, 3, 5));
        Server.Append(User, "Sent", Message("Sent after range", Noon(2024, 5, 5)));
        Server.Append(User, "Projects", Message("Project message 1", Noon(2024, 3, 1)));
        Server.Append(User, "Projects", Message("Project message 2", Noon(2024, 3, 1)));
        Server.Append(User, "Projects/Reports", Message("Report message 1", Noon(2024, 3, 2)));
        Server.Append(User, "Projects/Reports", Message("Report message 2", Noon(2024, 3, 2)));
        Client = new ImapClient(Server.Host, Server.Port, User, Password);
    }

    public Dovecot Server { get; } = new();
    public ImapClient Client { get; }

    public static string InboxSubject(int i) => $"Inbox message {i:D2}";
    public static DateTimeOffset InboxDate(int i) => InboxDates[(i - 1) / 5];
    public static string Body(string subject) => "Body of " + subject;

    private static DateTimeOffset Noon(int year, int month, int day) => new(year, month, day, 12, 0, 0, TimeSpan.Zero);

    private static MimeMessage Message(string subject, DateTimeOffset date, string attachment = null)
    {
        var message = new MimeMessage { Subject = subject, Date = date };
        message.From.Add(new MailboxAddress("Bob", Sender));
        message.To.Add(new MailboxAddress("Alice", User));
        var body = new BodyBuilder { TextBody = Body(subject) };
        if (attachment != null)
            body.Attachments.Add(attachment, Encoding.UTF8.GetBytes("quarterly figures"));
        message.Body = body.ToMessageBody();
        return message;
    }

    public void Dispose() => Server.Dispose();
}

public class ExportTests : IClassFixture<ExportAccount>, IDisposable
{
    private static readonly Regex Guid = new("^[0-9a-f]{8}-[0-9a-f]{4}-[0-9a-f]{4}-[0-9a-f]{4}-[0-9a-f]{12}$");
    private static readonly Dictionary<string, string> Radio = new()
    {
        ["pst"] = "PstOption", ["msg"] = "MSGOption", ["eml"] = "EMLOption", ["emlx"] = "EMLXOption", ["html"] = "HTMLOption",
        ["mhtml"] = "MHTMLOption", ["rtf"] = "RTFOption", ["SeparateMBOX"] = "SeparateMBOX", ["SingleMBOX"] = "SingleMBOX",
    };

    private readonly ExportAccount account;
    private readonly string destination = Directory.CreateTempSubdirectory("nordelix-export-").FullName;
    private ExportWindow window;
    private ExportWindowViewModel viewModel;
    private TreeNode root;

    public ExportTests(ExportAccount account)
    {
        this.account = account;
        App.IsDemo = false;
    }

    public void Dispose()
    {
        App.IsDemo = false;
        window?.Close();
        Directory.Delete(destination, true);
    }

    private string Exported => Path.Combine(destination, "NordeLix");
    private string AccountFolder => Path.Combine(Exported, ExportAccount.User);

    // Home -> Export: the export window on the account's folder tree, as MainView.ExportButton_Click builds it
    private void OpenExportWindow()
    {
        App.ImapClient = account.Client;
        var tree = ImapHelper.PopulateTreeAsync(account.Client);
        Ui.WaitFor(() => tree.IsCompleted);
        root = tree.Result;
        viewModel = new ExportWindowViewModel(new ObservableCollection<TreeNode> { root });
        window = new ExportWindow { DataContext = viewModel };
        window.Show();
        Ui.WaitFor(() => Ui.Find<TextBlock>(window, "ExportText").IsArrangeValid);
    }

    private TreeNode Node(string path) =>
        path.Split('/').Aggregate(root, (node, name) => node.Nodes.Single(n => n.Name == name));

    // A click with the headless mouse near the control's left edge (a radio button's circle), so commands run as for a person
    private static void Click(Control control)
    {
        var top = TopLevel.GetTopLevel(control)!;
        Ui.WaitFor(() => control.IsEffectivelyVisible && control.Bounds.Width > 0);
        var point = control.TranslatePoint(new Point(Math.Min(10, control.Bounds.Width / 2), control.Bounds.Height / 2), top)!.Value;
        top.MouseDown(point, MouseButton.Left);
        top.MouseUp(point, MouseButton.Left);
        Ui.WaitFor(() => true);
    }

    private void ChooseFormat(string format) => Click(Ui.Find<RadioButton>(window, Radio[format]));

    private ComboBox Combo(object items) => window.GetLogicalDescendants().OfType<ComboBox>().Single(c => c.ItemsSource == items);

    private void ChooseDestination()
    {
        PickerStub.NextPath = destination;
        Click(window.GetLogicalDescendants().OfType<Button>().Single(b => ToolTip.GetTip(b) as string == "Select destination path"));
        Ui.WaitFor(() => viewModel.DestinationPath == destination);
    }

    private void SetDates(DateTimeOffset? start, DateTimeOffset? end)
    {
        window.GetLogicalDescendants().OfType<CheckBox>().Single(c => c.Name == "DateFilter").IsChecked = true;
        var pickers = window.GetLogicalDescendants().OfType<DatePicker>().ToList();
        pickers[0].SelectedDate = start;
        pickers[1].SelectedDate = end;
        Ui.WaitFor(() => viewModel.IsDateFilterChecked && viewModel.StartDate == start && viewModel.EndDate == end);
    }

    private Button ExportButton => Ui.Find<TextBlock>(window, "ExportText").FindLogicalAncestorOfType<Button>()!;

    // Export, then the owner's closing message
    private string Export()
    {
        Click(ExportButton);
        return Ui.AnswerMessageBox(window, seconds: 120).Split('\n')[0];
    }

    private string Log()
    {
        var logs = Directory.GetFiles(Exported, "logs*.log");
        return string.Join("\n", logs.Select(File.ReadAllText));
    }

    private static void AssertLogged(string log, string folder, int count) =>
        Assert.Matches($@"Folder : {Regex.Escape(folder)}, Items: Exported Successfull?y\s*[:=]\s*{count}\b", log);

    [AvaloniaFact]
    public void TheChecksShowTheirMessages()
    {
        OpenExportWindow();

        Assert.Equal("Please select at least one folder to export from the folder tree.", Export());

        Node("INBOX").IsChecked = true;
        Assert.Equal("Please select a destination path.", Export());

        ChooseDestination();
        SetDates(new DateTimeOffset(2024, 3, 1, 0, 0, 0, TimeSpan.Zero), null);
        Assert.Equal("Please select both start and end dates to apply date filter.", Export());

        SetDates(new DateTimeOffset(2024, 3, 1, 0, 0, 0, TimeSpan.Zero), new DateTimeOffset(2024, 2, 1, 0, 0, 0, TimeSpan.Zero));
        Assert.Equal("Please select a valid date range to filter messages by date.", Export());

        Assert.False(Directory.Exists(Exported));

        // An export that fails shows its error: here a file stands where the NordeLix folder goes
        window.GetLogicalDescendants().OfType<CheckBox>().Single(c => c.Name == "DateFilter").IsChecked = false;
        File.WriteAllText(Exported, "");
        Assert.Contains("already exists", Export());
    }

    // INBOX is checked (its subfolder with it), Sent is not, and of Projects only its subfolder Reports.
    [AvaloniaTheory]
    [InlineData("pst", null, "500 (fast)")]
    [InlineData("msg", "From+Subject+Date(DD-MM-YYYY)", "10")]
    [InlineData("eml", "Subject+Date(YYYY-MM-DD)", "5 (slow)")]
    [InlineData("eml", "From+Subject+Date(YYYY-MM-DD)", "500 (fast)")]
    [InlineData("eml", "Date(YYYY-MM-DD)+From+Subject", "500 (fast)")]
    [InlineData("eml", "Unique Id", "500 (fast)")]
    [InlineData("emlx", "Date(YYYY-MM-DD)+Subject", "500 (fast)")]
    [InlineData("html", "Subject", "50")]
    [InlineData("mhtml", "Date(DD-MM-YYYY)+From+Subject", "10")]
    [InlineData("rtf", "Subject+Date(DD-MM-YYYY)", "500 (fast)")]
    [InlineData("SeparateMBOX", null, "10")]
    [InlineData("SingleMBOX", null, "5 (slow)")]
    public void EachFormatWritesTheCheckedFolders(string format, string template, string batch)
    {
        OpenExportWindow();
        Node("INBOX").IsChecked = true;
        Node("Projects/Reports").IsChecked = true;
        ChooseFormat(format);
        Assert.Equal(format, viewModel.ExportFormat);

        var templates = Combo(viewModel.NameFormats);
        Assert.Equal(template != null, templates.IsEffectivelyEnabled);
        if (template != null)
            templates.SelectedItem = template;
        Combo(viewModel.BatchSize).SelectedItem = batch;
        Assert.Equal(template ?? "Subject", viewModel.SelectedConvention);
        Assert.Equal(batch, viewModel.SelectedBatchSize);
        ChooseDestination();

        Assert.Contains("exported successfully", Export());

        var inbox = Enumerable.Range(1, 25).Select(ExportAccount.InboxSubject).ToList();
        string[] sub = ["Sub message 1", "Sub message 2", "Sub message 3"];
        string[] reports = ["Report message 1", "Report message 2"];
        switch (format)
        {
            case "pst":
                var pst = Assert.Single(Directory.GetFiles(Exported, "*.pst"));
                using (var stream = File.OpenRead(pst))
                using (var storage = PersonalStorage.FromStream(stream))
                {
                    string[] Subjects(FolderInfo folder) => folder.EnumerateMapiMessages().Select(m => m.Subject).Order().ToArray();
                    var top = storage.RootFolder;
                    Assert.Equal(["INBOX", "Projects"], top.GetSubFolders().Select(f => f.DisplayName).Order());
                    Assert.Equal(inbox, Subjects(top.GetSubFolder("INBOX")));
                    Assert.Equal(sub, Subjects(top.GetSubFolder("INBOX").GetSubFolder("Sub")));
                    Assert.Empty(Subjects(top.GetSubFolder("Projects")));
                    Assert.Equal(reports, Subjects(top.GetSubFolder("Projects").GetSubFolder("Reports")));
                    Assert.Single(top.GetSubFolder("INBOX").EnumerateMapiMessages().Single(m => m.Subject == ExportAccount.InboxSubject(7)).Attachments);
                }
                break;
            case "SeparateMBOX":
                var folder = Assert.Single(Directory.GetDirectories(Exported));
                Assert.EndsWith("_MBOX_Export", folder);
                Assert.Equal(inbox, MboxSubjects(Path.Combine(folder, "INBOX.mbox")));
                Assert.Equal(sub, MboxSubjects(Path.Combine(folder, "INBOX.sbd", "Sub.mbox")));
                Assert.Equal(reports, MboxSubjects(Path.Combine(folder, "Projects.sbd", "Reports.mbox")));
                Assert.Equal(["INBOX.mbox", "INBOX.sbd/Sub.mbox", "Projects.sbd/Reports.mbox"],
                    Directory.GetFiles(folder, "*", SearchOption.AllDirectories).Select(f => Path.GetRelativePath(folder, f)).Order());
                break;
            case "SingleMBOX":
                var mbox = Assert.Single(Directory.GetFiles(Assert.Single(Directory.GetDirectories(Exported)), "*"));
                Assert.EndsWith(".mbox", mbox);
                Assert.Equal(inbox.Concat(sub).Concat(reports).Order(), MboxSubjects(mbox));
                break;
            default:
                AssertMessageFiles(Path.Combine(AccountFolder, "INBOX"), format, template, inbox);
                AssertMessageFiles(Path.Combine(AccountFolder, "INBOX", "Sub"), format, template, sub);
                AssertMessageFiles(Path.Combine(AccountFolder, "Projects", "Reports"), format, template, reports);
                Assert.Empty(Directory.GetFiles(Path.Combine(AccountFolder, "Projects")));
                Assert.False(Directory.Exists(Path.Combine(AccountFolder, "Sent")));
                break;
        }

        var log = Log();
        AssertLogged(log, "INBOX", 25);
        AssertLogged(log, "Sub", 3);
        AssertLogged(log, "Reports", 2);
        Assert.DoesNotContain("Folder : Sent", log);
        Assert.Contains("Export Completed!", log);
    }

    private static string[] MboxSubjects(string path)
    {
        using var stream = File.OpenRead(path);
        var parser = new MimeParser(stream, MimeFormat.Mbox);
        var subjects = new List<string>();
        while (!parser.IsEndOfStream)
            subjects.Add(parser.ParseMessage().Subject);
        return subjects.Order().ToArray();
    }

    // The files of one folder: one a message, named by the template, each read back in its format
    private static void AssertMessageFiles(string folder, string format, string template, IReadOnlyList<string> subjects)
    {
        var files = Directory.GetFiles(folder);
        Assert.All(files, f => Assert.Equal("." + format, Path.GetExtension(f)));
        var names = files.Select(Path.GetFileNameWithoutExtension).ToList();
        if (template == "Unique Id")
            Assert.All(names, n => Assert.Matches(Guid, n));
        else
            Assert.Equal(subjects.Select(s => FileName(template, s)).Order(), names.Order());

        var read = files.Select(f => (Subject: ReadSubject(f, format), File: f)).ToList();
        Assert.Equal(subjects.Order(), read.Select(r => r.Subject).Order());
        if (format == "eml" && subjects.Contains(ExportAccount.InboxSubject(7)))
        {
            var withAttachment = MimeMessage.Load(read.Single(r => r.Subject == ExportAccount.InboxSubject(7)).File);
            Assert.Equal("report.txt", Assert.Single(withAttachment.Attachments).ContentDisposition.FileName);
        }
    }

    private static string FileName(string template, string subject)
    {
        var date = SubjectDate(subject).LocalDateTime;
        var from = $"[{ExportAccount.Sender}]";
        return template switch
        {
            "Subject" => subject,
            "Subject+Date(YYYY-MM-DD)" => $"{subject} ({date:yyyy-MM-dd})",
            "Subject+Date(DD-MM-YYYY)" => $"{subject} ({date:dd-MM-yyyy})",
            "Date(YYYY-MM-DD)+Subject" => $"({date:yyyy-MM-dd}) {subject}",
            "From+Subject+Date(DD-MM-YYYY)" => $"{from} {subject} ({date:dd-MM-yyyy})",
            "From+Subject+Date(YYYY-MM-DD)" => $"{from} {subject} ({date:yyyy-MM-dd})",
            "Date(DD-MM-YYYY)+From+Subject" => $"({date:dd-MM-yyyy}) {from} {subject}",
            "Date(YYYY-MM-DD)+From+Subject" => $"({date:yyyy-MM-dd}) {from} {subject}",
            _ => throw new ArgumentException(template),
        };
    }

    private static DateTimeOffset SubjectDate(string subject) => subject switch
    {
        "Sub message 1" => new(2024, 3, 15, 12, 0, 0, TimeSpan.Zero),
        "Sub message 2" => new(2024, 6, 1, 12, 0, 0, TimeSpan.Zero),
        "Sub message 3" => new(2024, 6, 2, 12, 0, 0, TimeSpan.Zero),
        _ when subject.StartsWith("Report") => new(2024, 3, 2, 12, 0, 0, TimeSpan.Zero),
        _ => ExportAccount.InboxDate(int.Parse(subject[^2..])),
    };

    private static string ReadSubject(string file, string format)
    {
        var bytes = File.ReadAllBytes(file);
        var text = Encoding.UTF8.GetString(bytes);
        switch (format)
        {
            case "eml":
                return MimeMessage.Load(file).Subject;
            case "mhtml":
                var page = MimeMessage.Load(file);
                Assert.Contains("<html>", page.HtmlBody);
                Assert.Contains(ExportAccount.Body(page.Subject), page.HtmlBody);
                return page.Subject;
            case "emlx":
                // the byte count of the message on the first line, the message, then Apple's property list
                var newline = Array.IndexOf(bytes, (byte)'\n');
                var length = int.Parse(Encoding.ASCII.GetString(bytes, 0, newline));
                Assert.StartsWith("<?xml", Encoding.UTF8.GetString(bytes, newline + 1 + length, bytes.Length - newline - 1 - length));
                return MimeMessage.Load(new MemoryStream(bytes, newline + 1, length)).Subject;
            case "html":
                Assert.StartsWith("<!DOCTYPE html>", text);
                var title = Regex.Match(text, "<title>(.*?)</title>").Groups[1].Value;
                Assert.Contains(ExportAccount.Body(title), text);
                return title;
            case "rtf":
                Assert.StartsWith(@"{\rtf1", text);
                var body = Regex.Match(text, @"Body of ([^\\}]*)").Groups[1].Value.Trim();
                return body;
            case "msg":
                // an OLE compound file holding the subject as UTF-16
                Assert.Equal(new byte[] { 0xD0, 0xCF, 0x11, 0xE0, 0xA1, 0xB1, 0x1A, 0xE1 }, bytes[..8]);
                var subject = Regex.Match(Path.GetFileNameWithoutExtension(file), @"(Inbox message \d\d|Sub message \d|Report message \d)").Value;
                Assert.Contains(subject, Encoding.Unicode.GetString(bytes));
                return subject;
            default:
                throw new ArgumentException(format);
        }
    }

    [AvaloniaFact]
    public void TheDateFilterExportsOnlyTheMessagesOfItsRange()
    {
        OpenExportWindow();
        Node("INBOX").IsChecked = true;
        Node("Sent").IsChecked = true;
        ChooseFormat("eml");
        ChooseDestination();
        SetDates(new DateTimeOffset(2024, 2, 1, 0, 0, 0, TimeSpan.Zero), new DateTimeOffset(2024, 3, 15, 0, 0, 0, TimeSpan.Zero));

        Assert.Contains("exported successfully", Export());

        string[] Subjects(string folder) => Directory.GetFiles(Path.Combine(AccountFolder, folder)).Select(f => MimeMessage.Load(f).Subject).Order().ToArray();
        // delivered in February and March, up to and with the end day
        Assert.Equal(Enumerable.Range(6, 10).Select(ExportAccount.InboxSubject), Subjects("INBOX"));
        Assert.Equal(["Sub message 1"], Subjects("INBOX/Sub"));
        // Sent goes by the date it was sent, not the date it was stored
        Assert.Equal(["Sent in range"], Subjects("Sent"));
        var log = Log();
        AssertLogged(log, "INBOX", 10);
        AssertLogged(log, "Sent", 1);
    }

    [AvaloniaTheory]
    [InlineData("eml")]
    [InlineData("pst")]
    [InlineData("SeparateMBOX")]
    [InlineData("SingleMBOX")]
    public void ADemoExportsTwentyItemsAFolder(string format)
    {
        App.IsDemo = true;
        OpenExportWindow();
        Node("INBOX").IsChecked = true;
        ChooseFormat(format);
        ChooseDestination();

        Assert.Contains("exported successfully", Export());

        switch (format)
        {
            case "eml":
                Assert.Equal(20, Directory.GetFiles(Path.Combine(AccountFolder, "INBOX")).Length);
                Assert.Equal(3, Directory.GetFiles(Path.Combine(AccountFolder, "INBOX", "Sub")).Length);
                break;
            case "pst":
                using (var stream = File.OpenRead(Assert.Single(Directory.GetFiles(Exported, "*.pst"))))
                using (var storage = PersonalStorage.FromStream(stream))
                {
                    var inbox = storage.RootFolder.GetSubFolder("INBOX");
                    Assert.Equal(20, inbox.EnumerateMapiMessages().Count());
                    Assert.Equal(3, inbox.GetSubFolder("Sub").EnumerateMapiMessages().Count());
                }
                break;
            case "SeparateMBOX":
                var folder = Assert.Single(Directory.GetDirectories(Exported));
                Assert.Equal(20, MboxSubjects(Path.Combine(folder, "INBOX.mbox")).Length);
                Assert.Equal(3, MboxSubjects(Path.Combine(folder, "INBOX.sbd", "Sub.mbox")).Length);
                break;
            case "SingleMBOX":
                Assert.Equal(23, MboxSubjects(Assert.Single(Directory.GetFiles(Assert.Single(Directory.GetDirectories(Exported))))).Length);
                break;
        }
        AssertLogged(Log(), "INBOX", 20);
    }

    [AvaloniaTheory]
    [InlineData("eml", false)]
    [InlineData("pst", false)]
    [InlineData("eml", true)]
    public void AbortStopsTheExportWithTheCancelMessage(string format, bool closeButton)
    {
        OpenExportWindow();
        Node("INBOX").IsChecked = true;
        ChooseFormat(format);
        Combo(viewModel.BatchSize).SelectedItem = "5 (slow)";
        ChooseDestination();

        Click(ExportButton);
        var progress = Ui.WaitForWindow<ProgressWindow>(window);
        var progressModel = (ExportProgressViewModel)progress.DataContext!;
        Ui.WaitFor(() => progressModel.ProgressValue >= 3);
        // Abort, or the title bar's close button after its confirmation
        var abort = progress.GetLogicalDescendants().OfType<Button>().Single(b => closeButton ? b.Content is PathIcon : b.Content as string == "Abort");
        abort.RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
        if (closeButton)
            Assert.StartsWith("Are you sure", Ui.AnswerMessageBox(window));

        Assert.Equal("Process cancelled by user.", Ui.AnswerMessageBox(window, seconds: 60).Split('\n')[0]);
        Assert.True(progressModel.IsCancelled);
        var written = format == "eml"
            ? Directory.GetFiles(Path.Combine(AccountFolder, "INBOX")).Length
            : PstCount(Assert.Single(Directory.GetFiles(Exported, "*.pst")));
        Assert.InRange(written, 3, 24);
        Ui.WaitFor(() => Log().Contains("Cancelled By User!"));
        Assert.DoesNotContain("Export Completed!", Log());
    }

    private static int PstCount(string pst)
    {
        using var stream = File.OpenRead(pst);
        using var storage = PersonalStorage.FromStream(stream);
        return storage.RootFolder.GetSubFolder("INBOX").EnumerateMapiMessages().Count();
    }
}
