using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using Avalonia.Threading;
using EvroFen.Models;

namespace EvroFen.Helpers;

public static class ImapHelper
{
    private record Folder(ImapFolderInfo Info, List<Folder> SubFolders);

    // The account's folders in their IMAP hierarchy under a root node named after the account.
    // Folders are listed off the UI thread; nodes are built on it (TreeNode looks up its icon in the app's resources).
    public static async Task<TreeNode> PopulateTreeAsync(ImapClient client)
    {
        var folders = await Task.Run(() => ListFolders(client, null));
        return await OnUiThread(() =>
        {
            var root = new TreeNode(client.Username, client.Username, "", 0, "FolderRegular", false, false);
            AddNodes(root, folders, client.Username);
            return root;
        });
    }

    // Sets the icons again on a tree read back from the settings, where they are not stored.
    public static Task AssignIconsAsync(TreeNode node) => OnUiThread(() => AssignIcons(node));

    public static Task<MapiMessage> FetchMessageAsync(ImapClient client, string uniqueId, string folder, CancellationToken token)
        => Task.Run(() =>
        {
            client.SelectFolder(folder);
            token.ThrowIfCancellationRequested();
            return MapiMessage.FromMailMessage(client.FetchMessage(uniqueId));
        }, token);

    private static List<Folder> ListFolders(ImapClient client, string parent)
        => client.ListFolders(parent).Select(f => new Folder(f, ListFolders(client, f.Name))).ToList();

    private static void AddNodes(TreeNode parent, List<Folder> folders, string account)
    {
        foreach (var folder in folders)
        {
            var node = new TreeNode(folder.Info.ShortName, account, folder.Info.Name, folder.Info.TotalMessageCount,
                IconName(folder.Info.ShortName), true, true);
            AddNodes(node, folder.SubFolders, account);
            parent.Nodes.Add(node);
        }
    }

    private static TreeNode AssignIcons(TreeNode node)
    {
        if (Application.Current!.TryFindResource(node.IconName, out var resource))
            node.Icon = (StreamGeometry)resource;
        foreach (var child in node.Nodes)
            AssignIcons(child);
        return node;
    }

    private static async Task<T> OnUiThread<T>(Func<T> build)
        => Dispatcher.UIThread.CheckAccess() ? build() : await Dispatcher.UIThread.InvokeAsync(build);

    // The mapping of PSTHelper.CreateDirectoryNodeAsync, by name in any case, with IMAP's Trash and Junk.
    private static string IconName(string folderName) => folderName.ToLowerInvariant() switch
    {
        "inbox" => "MailInboxRegular",
        "sent" or "sent items" => "SendRegular",
        "outbox" => "MailOutboxRegular",
        "drafts" => "DraftsRegular",
        "deleted items" or "trash" => "DeleteRegular",
        "junk e-mail" or "junk" => "FolderJunkRegular",
        "contacts" => "ContactsRegular",
        "calendar" => "CalendarRegular",
        "tasks" => "TaskListRegular",
        "notes" => "NoteRegular",
        "journals" => "NotebookRegular",
        _ => "FolderRegular",
    };
}
