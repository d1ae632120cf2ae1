// Stand-in for Aspose.Email's PersonalStorage and FolderInfo. No served package writes PST, so this is a plain stand-in:
// its ".pst" is a zip with one folder per PST folder and one .eml per message, which it also reads back.
// A folder's entry id is its path in the zip, a message's the path of its .eml; the folder's container class is its entry comment.
using System.IO.Compression;
using Aspose.Email.Mapi;
using MimeKit;

namespace Aspose.Email.Storage.Pst;

public enum FileFormatVersion
{
    Unicode,
}

public enum StandardIpmFolder
{
    DeletedItems,
}

public class PersonalStorage : IDisposable
{
    private readonly Dictionary<string, FolderInfo> folders = new();
    private readonly Stream owned;

    private PersonalStorage(Stream stream, ZipArchiveMode mode, bool ownsStream)
    {
        owned = ownsStream ? stream : null;
        Zip = new ZipArchive(stream, mode, leaveOpen: true);
        RootFolder = new FolderInfo(this, "", "", "");
        folders[""] = RootFolder;
        if (mode == ZipArchiveMode.Read)
            Load();
    }

    internal ZipArchive Zip { get; }
    public FolderInfo RootFolder { get; }
    public MessageStore Store { get; } = new();

    public static PersonalStorage Create(Stream stream, FileFormatVersion version) => new(stream, ZipArchiveMode.Create, false);

    public static PersonalStorage Create(string path, FileFormatVersion version) => new(File.Create(path), ZipArchiveMode.Create, true);

    public static PersonalStorage FromStream(Stream stream) => new(stream, ZipArchiveMode.Read, false);

    public FolderInfo GetFolderById(string entryId) => folders.GetValueOrDefault(entryId.TrimEnd('/'));

    public FolderInfo GetPredefinedFolder(StandardIpmFolder folder)
        => RootFolder.GetSubFolder("Deleted Items") ?? RootFolder.AddSubFolder("Deleted Items");

    public MapiMessage ExtractMessage(string entryId) => ReadMessage(Zip.GetEntry(entryId) ?? throw new KeyNotFoundException(entryId));

    public MapiAttachmentCollection ExtractAttachments(string entryId) => ExtractMessage(entryId).Attachments;

    internal MapiMessage ReadMessage(ZipArchiveEntry entry)
    {
        lock (Zip)
        {
            using var stream = entry.Open();
            return MapiMessage.FromMailMessage(new MailMessage(MimeMessage.Load(stream)));
        }
    }

    internal FolderInfo Register(FolderInfo folder) => folders[folder.EntryIdString] = folder;

    private void Load()
    {
        foreach (var entry in Zip.Entries)
        {
            var path = entry.FullName.TrimEnd('/');
            var isMessage = !entry.FullName.EndsWith('/');
            var folder = Folder(isMessage ? Path.GetDirectoryName(path)?.Replace('\\', '/') ?? "" : path);
            if (isMessage)
                folder.Entries.Add(entry);
            else
                folder.ContainerClass = entry.Comment;
        }
    }

    private FolderInfo Folder(string path)
    {
        if (folders.TryGetValue(path, out var folder))
            return folder;
        var slash = path.LastIndexOf('/');
        var parent = Folder(slash < 0 ? "" : path[..slash]);
        folder = Register(new FolderInfo(this, path[(slash + 1)..], path, "IPF.Note"));
        parent.SubFolders.Add(folder);
        return folder;
    }

    public void Dispose()
    {
        Zip.Dispose();
        owned?.Dispose();
    }
}

// The zip carries no password.
public class MessageStore
{
    public void ChangePassword(string password)
        => throw new NotSupportedException("This storage is a zip of .eml files and cannot carry a password.");
}

public class FolderInfo
{
    private readonly PersonalStorage storage;
    private int written;

    internal FolderInfo(PersonalStorage storage, string displayName, string entryId, string containerClass)
    {
        this.storage = storage;
        DisplayName = displayName;
        EntryIdString = entryId;
        ContainerClass = containerClass;
    }

    internal List<FolderInfo> SubFolders { get; } = new();
    internal List<ZipArchiveEntry> Entries { get; } = new();
    public string DisplayName { get; }
    public string EntryIdString { get; }
    public string ContainerClass { get; internal set; }
    public int ContentCount => Entries.Count + written;
    public bool HasSubFolders => SubFolders.Count > 0;

    public List<FolderInfo> GetSubFolders() => SubFolders.ToList();

    public IEnumerable<FolderInfo> EnumerateFolders() => SubFolders;

    public FolderInfo GetSubFolder(string name) => SubFolders.FirstOrDefault(f => f.DisplayName == name);

    public FolderInfo AddSubFolder(string name) => AddSubFolder(name, "IPF.Note");

    public FolderInfo AddSubFolder(string name, string containerClass)
    {
        name = name.Replace('/', '_').Replace('\\', '_');
        var path = EntryIdString == "" ? name : EntryIdString + "/" + name;
        lock (storage.Zip)
            storage.Zip.CreateEntry(path + "/").Comment = containerClass ?? "";
        var folder = storage.Register(new FolderInfo(storage, name, path, containerClass ?? ""));
        SubFolders.Add(folder);
        return folder;
    }

    public void AddMessage(MapiMessage message)
    {
        lock (storage.Zip)
        {
            var name = (EntryIdString == "" ? "" : EntryIdString + "/") + $"{ContentCount + 1:D6}.eml";
            using (var stream = storage.Zip.CreateEntry(name).Open())
                message.Mime.WriteTo(stream);
            written++;
        }
    }

    public void AddMessages(IEnumerable<MapiMessage> messages)
    {
        foreach (var message in messages)
            AddMessage(message);
    }

    public IEnumerable<MapiMessage> EnumerateMapiMessages() => Entries.Select(storage.ReadMessage);
}
