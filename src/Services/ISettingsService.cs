/*
 * Declares asynchronous storage of account choices: one last opened account, a recent list and a
 * saved list, each with a matching get and save method.
 */
using CredentialManagement;
using EvroFen.Models;
using System.Formats.Tar;
using System.Text.Json;
using static System.Net.Mime.MediaTypeNames;

namespace EvroFen.Services
{
    public interface ISettingsService
    {
        Task<Account> GetLastOpenedAccountAsync();
        Task<List<Account>> GetRecentAccountsAsync();
        Task<List<Account>> GetSavedAccountsAsync();
        Task SaveLastOpenedAccountAsync(Account account);
        Task SaveRecentAccountsAsync(List<Account> recentAccounts);
        Task SaveSavedAccountsAsync(List<Account> savedAccounts);
        /// <summary>
        /// The tree is stored per username, and LoadTree takes the same username to fetch it back.
        /// </summary>
        Task SaveTree(string username, TreeNode treeNode);
        Task<TreeNode> LoadTree(string username);
    }
}
