/*
 * Lists the folders of a PST file by kind: mail, calendar, contact, task and note. Each method
 * opens the file on its own read-only stream and loads it with Aspose's PersonalStorage. It then
 * walks the folders enumerated from the root folder and keeps those that match a container class
 * or a name substring. Stream and storage are disposed when the method returns. The methods share
 * only the system folder list, which the mail query alone uses. None of them awaits anything, so
 * each runs synchronously on the calling thread.
 */
namespace EvroFen.Services
{
    public class PSTDataService : IPSTDataService
    {
        /// <summary>
        /// Matched exactly and case-sensitively against DisplayName, so a folder named "Sync Issues
        /// 2" would not be excluded.
        /// </summary>
        private readonly List<string> SystemFolders = new()
    {
        "Local Failures",
        "Quick Step Settings",
        "RSS Feeds",
        "Sync Issues",
        "Yammer Root",
        "Conflicts",
        "Server Failures",
        "Clutter",
        "Conversation Action Settings",
        "Files",
        "PersonMetadata"
    };
        public async Task<IEnumerable<Aspose.Email.Storage.Pst.FolderInfo>> GetEmailFoldersAsync(string pstFilePath)
        {
            List<Aspose.Email.Storage.Pst.FolderInfo> folders = [];
            // FileShare.Read lets other readers open the file meanwhile but refuses writers; the
            // using declarations release the stream and storage when the method exits, even on an
            // exception.
            using var fileStream = new FileStream(pstFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var storage = Aspose.Email.Storage.Pst.PersonalStorage.FromStream(fileStream);
            foreach (var folder in storage.RootFolder.EnumerateFolders())
            {
                if (!SystemFolders.Contains(folder.DisplayName))
                {
                    // An empty container class passes as mail, but a null one does not, since ==
                    // compares it with "".
                    if (folder.ContainerClass == "IPF.Note" || folder.ContainerClass == "IPF.Imap" || folder.ContainerClass == "")
                    {
                        // This is a case-sensitive substring test, so a mail folder named "Project
                        // Notes" is dropped here while "project notes" is kept.
                        if (!folder.DisplayName.Contains("Contacts") && !folder.DisplayName.Contains("Calendar") && !folder.DisplayName.Contains("Tasks") && !folder.DisplayName.Contains("Notes") && !folder.DisplayName.Contains("Journal"))
                        {
                            folders.Add(folder);
                        }
                    }
                }
            }
            return folders;
        }

        public async Task<IEnumerable<Aspose.Email.Storage.Pst.FolderInfo>> GetCalendarFoldersAsync(string pstFilePath)
        {
            List<Aspose.Email.Storage.Pst.FolderInfo> folders = [];
            using var fileStream = new FileStream(pstFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var storage = Aspose.Email.Storage.Pst.PersonalStorage.FromStream(fileStream);
            foreach (var folder in storage.RootFolder.EnumerateFolders())
            {
                // Either test is enough, so a mail-class folder named "Calendar Invites" lands
                // here even though the mail query excludes it; system folder names are not
                // filtered out.
                if (folder.ContainerClass == "IPF.Appointment" || folder.DisplayName.Contains("Calendar"))
                {
                    folders.Add(folder);
                }
            }
            return folders;
        }
        public async Task<IEnumerable<Aspose.Email.Storage.Pst.FolderInfo>> GetContactFoldersAsync(string pstFilePath)
        {
            List<Aspose.Email.Storage.Pst.FolderInfo> folders = [];
            using var fileStream = new FileStream(pstFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var storage = Aspose.Email.Storage.Pst.PersonalStorage.FromStream(fileStream);
            foreach (var folder in storage.RootFolder.EnumerateFolders())
            {
                // As with calendars, a name containing "Contacts" is enough whatever the folder's
                // class.
                if (folder.ContainerClass == "IPF.Contact" || folder.DisplayName.Contains("Contacts"))
                {
                    folders.Add(folder);
                }
            }
            return folders;
        }
        public async Task<IEnumerable<Aspose.Email.Storage.Pst.FolderInfo>> GetTaskFoldersAsync(string pstFilePath)
        {
            List<Aspose.Email.Storage.Pst.FolderInfo> folders = [];
            using var fileStream = new FileStream(pstFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var storage = Aspose.Email.Storage.Pst.PersonalStorage.FromStream(fileStream);
            foreach (var folder in storage.RootFolder.EnumerateFolders())
            {
                // A folder named "Tasks and Notes" matches here and in the note query too.
                if (folder.ContainerClass == "IPF.Task" || folder.DisplayName.Contains("Tasks"))
                {
                    folders.Add(folder);
                }
            }
            return folders;
        }
        public async Task<IEnumerable<Aspose.Email.Storage.Pst.FolderInfo>> GetNoteFoldersAsync(string pstFilePath)
        {
            List<Aspose.Email.Storage.Pst.FolderInfo> folders = [];
            using var fileStream = new FileStream(pstFilePath, FileMode.Open, FileAccess.Read, FileShare.Read);
            using var storage = Aspose.Email.Storage.Pst.PersonalStorage.FromStream(fileStream);
            foreach (var folder in storage.RootFolder.EnumerateFolders())
            {
                // Matches IPF.StickyNote or any name containing "Notes", compared
                // case-sensitively.
                if (folder.ContainerClass == "IPF.StickyNote" || folder.DisplayName.Contains("Notes"))
                {
                    folders.Add(folder);
                }
            }
            return folders;
        }
    }
}
