// Stand-in for Aspose.Email's IMAP client and its paging types (Aspose.Email.Clients.Imap), over MailKit's ImapClient.
// One connection; every call holds the lock, since the app calls one client from several tasks.
using Aspose.Email.Tools.Search;
using MailKit;
using MailKit.Search;
using MailKit.Security;
using MK = MailKit.Net.Imap;

namespace Aspose.Email.Clients.Imap;

public class ImapClient
{
    private static readonly FetchRequest Summary = new(MessageSummaryItems.UniqueId | MessageSummaryItems.Flags
        | MessageSummaryItems.InternalDate | MessageSummaryItems.Envelope);
    private readonly MK.ImapClient client = new();
    private readonly object sync = new();
    private IMailFolder folder;

    public ImapClient()
    {
    }

    public ImapClient(string host, int port, string username, string password)
    {
        Host = host;
        Port = port;
        Username = username;
        Password = password;
    }

    public string Host { get; set; }
    public int Port { get; set; }
    public string Username { get; set; }
    public string Password { get; set; }
    public SecurityOptions SecurityOptions { get; set; } = SecurityOptions.Auto;
    public int Timeout { get; set; } = 100000;
    public int ConnectionsQuantity { get; set; } = 1;
    public MultiConnectionMode UseMultiConnection { get; set; }

    public ImapFolderInfo CurrentFolder
    {
        get
        {
            lock (sync)
                return folder == null ? null : new ImapFolderInfo(folder);
        }
    }

    // Connects and logs in: false when the server refuses the credentials.
    public bool ValidateCredentials()
    {
        lock (sync)
        {
            if (client.IsConnected)
                client.Disconnect(true);
            try
            {
                Connect();
                return true;
            }
            catch (AuthenticationException)
            {
                client.Disconnect(true);
                return false;
            }
        }
    }

    public void SelectFolder(string folderName) => Run(() =>
    {
        folder = client.GetFolder(folderName);
        folder.Open(FolderAccess.ReadOnly);
        return folder;
    });

    public Task SelectFolderAsync(string folderName) => Task.Run(() => SelectFolder(folderName));

    public ImapFolderInfo GetFolderInfo(string folderName) => Run(() => Info(client.GetFolder(folderName)));

    // The folders directly beneath parentFolder (null: the top level of the personal namespace).
    public List<ImapFolderInfo> ListFolders(string parentFolder = null) => Run(() =>
    {
        // A namespace with a prefix ("INBOX." on some servers) is itself the one top-level folder.
        var top = client.GetFolder(client.PersonalNamespaces[0]);
        if (string.IsNullOrEmpty(parentFolder) && top.FullName != "")
            return [Info(top)];
        var parent = string.IsNullOrEmpty(parentFolder) ? top : client.GetFolder(parentFolder);
        return parent.GetSubfolders(false).Select(Info).ToList();
    });

    // Page pageOffset of the selected folder, itemsPerPage messages a page, in ascending sequence order.
    public ImapPageInfo ListMessagesByPage(int itemsPerPage, int pageOffset, PageSettings settings) => Run(() =>
    {
        var open = SelectedFolder();
        var first = pageOffset * itemsPerPage;
        var last = Math.Min(first + itemsPerPage, open.Count) - 1;
        var items = last < first ? [] : open.Fetch(first, last, Summary);
        return new ImapPageInfo(items, open.Count, itemsPerPage, pageOffset);
    });

    public ImapPageInfo ListMessagesByPage(MailQuery query, PageInfo page, PageSettings settings) => Run(() =>
    {
        var open = SelectedFolder();
        var uids = open.Search(query.Query).OrderBy(uid => uid.Id).ToList();
        var slice = uids.Skip(page.PageOffset * page.ItemsPerPage).Take(page.ItemsPerPage).ToList();
        var items = slice.Count == 0 ? [] : open.Fetch(slice, Summary);
        return new ImapPageInfo(items, uids.Count, page.ItemsPerPage, page.PageOffset);
    });

    // The messages of the selected folder with these sequence numbers (1-based), in that order.
    public List<MailMessage> FetchMessages(int[] sequenceNumbers) => Run(() =>
    {
        var open = SelectedFolder();
        if (sequenceNumbers.Length == 0)
            return new List<MailMessage>();
        var summaries = open.Fetch(sequenceNumbers.Select(n => n - 1).ToList(), Summary).ToDictionary(s => s.Index);
        return sequenceNumbers.Select(n => Fetch(open, summaries[n - 1])).ToList();
    });

    // The message of the selected folder with this unique id.
    public MailMessage FetchMessage(string uniqueId) => Run(() =>
    {
        var open = SelectedFolder();
        var summary = open.Fetch([UniqueId.Parse(uniqueId)], Summary).FirstOrDefault()
            ?? throw new KeyNotFoundException($"No message {uniqueId} in {open.FullName}.");
        return Fetch(open, summary);
    });

    private static MailMessage Fetch(IMailFolder open, IMessageSummary summary)
        => new(open.GetMessage(summary.UniqueId), summary.Flags?.HasFlag(MessageFlags.Seen) == true, summary.InternalDate);

    private static ImapFolderInfo Info(IMailFolder mailFolder)
    {
        if (!mailFolder.IsOpen && (mailFolder.Attributes & (FolderAttributes.NoSelect | FolderAttributes.NonExistent)) == 0)
            mailFolder.Status(StatusItems.Count);
        return new ImapFolderInfo(mailFolder);
    }

    private IMailFolder SelectedFolder() => folder ?? throw new InvalidOperationException("No folder is selected.");

    private void Connect()
    {
        client.Timeout = Timeout;
        client.Connect(Host, Port, SecureSocketOptions.Auto);
        client.Authenticate(Username, Password);
    }

    private T Run<T>(Func<T> action)
    {
        lock (sync)
        {
            if (!client.IsConnected || !client.IsAuthenticated)
            {
                if (client.IsConnected)
                    client.Disconnect(true);
                Connect();
                if (folder != null)
                {
                    folder = client.GetFolder(folder.FullName);
                    folder.Open(FolderAccess.ReadOnly);
                }
            }
            return action();
        }
    }
}

public class ImapFolderInfo
{
    internal ImapFolderInfo(IMailFolder folder)
    {
        Name = folder.FullName;
        ShortName = folder.Name;
        TotalMessageCount = folder.Count;
    }

    // The full folder name, as SelectFolder and GetFolderInfo take it.
    public string Name { get; }
    public string ShortName { get; }
    public int TotalMessageCount { get; }
}

public class PageSettings
{
}

public class PageInfo
{
    public PageInfo(int itemsPerPage, int pageOffset)
    {
        ItemsPerPage = itemsPerPage;
        PageOffset = pageOffset;
    }

    public int ItemsPerPage { get; }
    public int PageOffset { get; }
}

public class ImapPageInfo : PageInfo
{
    internal ImapPageInfo(IEnumerable<IMessageSummary> items, int totalCount, int itemsPerPage, int pageOffset)
        : base(itemsPerPage, pageOffset)
    {
        Items = new ImapMessageInfoCollection();
        Items.AddRange(items.OrderBy(s => s.Index).Select(s => new ImapMessageInfo(s)));
        TotalCount = totalCount;
    }

    public ImapMessageInfoCollection Items { get; }
    public int TotalCount { get; }
    public bool LastPage => Items.Count == 0 || (PageOffset + 1) * ItemsPerPage >= TotalCount;
    public PageInfo NextPage => new(ItemsPerPage, PageOffset + 1);
}

public class ImapMessageInfoCollection : List<ImapMessageInfo>
{
}

public class ImapMessageInfo
{
    internal ImapMessageInfo(IMessageSummary summary)
    {
        var envelope = summary.Envelope;
        var from = envelope.From.Mailboxes.FirstOrDefault();
        Sender = from == null ? null : new MailAddress(from.Address, from.Name);
        To = new MailAddressCollection();
        To.AddRange(envelope.To.Mailboxes.Select(m => new MailAddress(m.Address, m.Name)));
        Subject = envelope.Subject;
        UniqueId = summary.UniqueId.Id.ToString();
        Date = (envelope.Date ?? summary.InternalDate ?? default).LocalDateTime;
        IsRead = summary.Flags?.HasFlag(MessageFlags.Seen) == true;
        SequenceNumber = summary.Index + 1;
    }

    public MailAddress Sender { get; }
    public MailAddressCollection To { get; }
    public string Subject { get; }
    public string UniqueId { get; }
    public DateTime Date { get; }
    public bool IsRead { get; }
    public int SequenceNumber { get; }
}

public class ImapQueryBuilder
{
    private readonly List<SearchQuery> terms = new();

    public ImapQueryBuilder()
    {
        SentDate = new DateComparisonField(terms, SearchQuery.SentSince, SearchQuery.SentBefore);
        InternalDate = new DateComparisonField(terms, SearchQuery.DeliveredAfter, SearchQuery.DeliveredBefore);
    }

    public DateComparisonField SentDate { get; }
    public DateComparisonField InternalDate { get; }

    public MailQuery GetQuery() => new(terms.Aggregate(SearchQuery.All, (query, term) => query.And(term)));
}
