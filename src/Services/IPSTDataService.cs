/*
 * Declares asynchronous lookups that each take a PST file path and return that file's folders of
 * one item kind: mail, contacts, calendar entries, tasks or notes.
 */
using Aspose.Email.Storage.Pst;

namespace EvroFen.Services
{
    public interface IPSTDataService
    {
        Task<IEnumerable<FolderInfo>> GetEmailFoldersAsync(string pstFilePath);
        Task<IEnumerable<FolderInfo>> GetContactFoldersAsync(string pstFilePath);
        Task<IEnumerable<FolderInfo>> GetCalendarFoldersAsync(string pstFilePath);
        Task<IEnumerable<FolderInfo>> GetTaskFoldersAsync(string pstFilePath);
        Task<IEnumerable<FolderInfo>> GetNoteFoldersAsync(string pstFilePath);
    }
}
