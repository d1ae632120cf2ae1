/*
 * Keeps the app's settings and per-account tree caches as indented JSON files in a folder under
 * the local application data directory. The constructor creates that folder and loads
 * settings.json into an in-memory AppSettings. The account methods change that object, and each
 * change goes back through SaveSettings, which rewrites the whole file. Saved-account reads and
 * writes reload from disk first, while recent and last-opened accounts work on the copy in memory.
 * Read and write failures are swallowed: loads fall back to defaults or null, and saves return
 * normally.
 */
using EvroFen.Models;
using System.Text.Json;

namespace EvroFen.Services
{
    public class SettingsService : ISettingsService
    {
        private readonly string _settingsFilePath;
        private readonly string _settingsFolderPath;
        private AppSettings _settings;
        /// <summary>
        /// Upper bound on RecentAccounts after each save; the oldest entries at the end of the list
        /// are dropped first.
        /// </summary>
        private const int MAX_RECENT_ACCOUNTS = 10;

        public SettingsService()
        {
            _settingsFolderPath = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
            "NordeLix IMAP Backup Tool");

            Directory.CreateDirectory(_settingsFolderPath);
            _settingsFilePath = Path.Combine(_settingsFolderPath, "settings.json");
            LoadSettings();
        }

        /// <summary>
        /// A missing file, an unreadable file, bad JSON or a literal null all give a fresh
        /// AppSettings, so _settings is never left null.
        /// </summary>
        private void LoadSettings()
        {
            try
            {
                if (File.Exists(_settingsFilePath))
                {
                    var json = File.ReadAllText(_settingsFilePath);
                    _settings = JsonSerializer.Deserialize<AppSettings>(json) ?? new AppSettings();
                }
                else
                {
                    _settings = new AppSettings();
                }
            }
            catch(Exception ex)
            {
                _settings = new AppSettings();
            }
            
        }

        /// <summary>
        /// Returns null when there is no cache file or reading fails, but a file holding JSON null
        /// gives an empty TreeNode instead.
        /// </summary>
        public async Task<TreeNode> LoadTree(string userName)
        {
            try
            {
                // Usernames are split on invalid file-name characters and rejoined with
                // underscores, so me/work maps to me_work.json.
                var filePath = TreeFilePath(userName);
                if (File.Exists(filePath))
                {
                    var json = File.ReadAllText(filePath);
                    return JsonSerializer.Deserialize<TreeNode>(json) ?? new TreeNode();
                }
            }
            catch (Exception)
            {
            }
            return null;
        }

        // The account's tree cache, named after the account and kept in the settings folder
        private string TreeFilePath(string username) =>
            Path.Combine(_settingsFolderPath, string.Join("_", username.Split(Path.GetInvalidFileNameChars())) + ".json");

        private void SaveSettings()
        {
            try
            {
                var json = JsonSerializer.Serialize(_settings, new JsonSerializerOptions
                {
                    WriteIndented = true
                });
                File.WriteAllText(_settingsFilePath, json);
            }
            catch (Exception)
            {
                // Silently fail - no logging
            }
        }
        public async Task SaveTree(string username,TreeNode treeNode)
        {
            try
            {
                // Recreated here in case the folder was removed after the constructor ran.
                Directory.CreateDirectory(_settingsFolderPath);
                var filePath = TreeFilePath(username);
                var json = JsonSerializer.Serialize(treeNode, new JsonSerializerOptions
                {
                    WriteIndented = true
                });
                File.WriteAllText(filePath, json);
            }
            catch (Exception)
            {
            }
        }

        public Task<Account?> GetLastOpenedAccountAsync()
        {
            // Never returns null; with nothing stored, callers get a blank Account.
            return Task.FromResult(_settings.LastOpenedAccount ?? new Account());
        }

        public Task<List<Account>> GetRecentAccountsAsync()
        {
            // Hands out the live list, so caller edits change the in-memory settings until the
            // next save writes them.
            return Task.FromResult(_settings.RecentAccounts);
        }

        public Task<List<Account>> GetSavedAccountsAsync()
        {
            // Reloads so external edits to settings.json are seen, replacing whatever _settings
            // held.
            LoadSettings();
            return Task.FromResult(_settings.SavedAccounts);
        }

        public Task SaveLastOpenedAccountAsync(Account account)
        {
            // Update last opened account
            _settings.LastOpenedAccount = account;

            // Update recent accounts list
            var existingAccount = _settings.RecentAccounts
                .FirstOrDefault(a => a.Username == account.Username && a.Host == account.Host);

            // Accounts count as the same when Username and Host both match; a match is moved to
            // the front, so the count stays the same.
            if (existingAccount == null)
            {
                _settings.RecentAccounts.Insert(0, account);
            }
            else
            {
                _settings.RecentAccounts.Remove(existingAccount);
                _settings.RecentAccounts.Insert(0, account);
            }

            
            // Limit the number of recent accounts
            if (_settings.RecentAccounts.Count > MAX_RECENT_ACCOUNTS)
            {
                // A single removal suffices when the list was within the cap, because each call
                // adds at most one: 10 entries plus a new account makes 11, and the last one goes.
                _settings.RecentAccounts.RemoveAt(_settings.RecentAccounts.Count - 1);
            }

            SaveSettings();
            return Task.CompletedTask;
        }

        public Task SaveRecentAccountsAsync(List<Account> recentAccounts)
        {
            // Copied first because callers may pass the very list GetRecentAccountsAsync returned,
            // which Clear would otherwise empty before AddRange.
            var accounts = recentAccounts.ToList();
            _settings.RecentAccounts.Clear();
            _settings.RecentAccounts.AddRange(accounts);
            while (_settings.RecentAccounts.Count > MAX_RECENT_ACCOUNTS)
                _settings.RecentAccounts.RemoveAt(_settings.RecentAccounts.Count - 1);
            SaveSettings();
            return Task.CompletedTask;
        }

        public Task SaveSavedAccountsAsync(List<Account> savedAccounts)
        {
            // Reloads first so the other settings written back are the ones currently on disk.
            LoadSettings();
            _settings.SavedAccounts.Clear();
            _settings.SavedAccounts.AddRange(savedAccounts);
            SaveSettings();
            return Task.CompletedTask;
        }
    }
}
