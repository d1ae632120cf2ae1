/*
 * Keeps an observable list of saved mail accounts in step with the settings service store. Each
 * add or remove reads the stored list, changes it and writes it back. Adding then reloads the
 * observable list, while removing edits it directly and also deletes the account's stored
 * credential.
 */
using Aspose.Email.Clients.Imap;
using CommunityToolkit.Mvvm.ComponentModel;
using EvroFen.Helpers;
using EvroFen.Services;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Platform.Storage;

namespace EvroFen.ViewModels
{
    public partial class ManageAccountsViewModel : ViewModelBase
    {
        public ObservableCollection<Account> SavedAccounts { get; set; } = [];

        [ObservableProperty] private ImapClient _imapClient;

        public readonly ISettingsService _settingsService;

        public ManageAccountsViewModel(ISettingsService settingsService)
        {
            _settingsService = settingsService;

            // Loading starts here without being awaited, so SavedAccounts may still be empty when
            // the constructor returns.
            LoadSavedAccountsAsync();
        }

        public async Task LoadSavedAccountsAsync()
        {
            SavedAccounts.Clear();
            var accounts = await _settingsService.GetSavedAccountsAsync();
            foreach (var acc in accounts)
                SavedAccounts.Add(acc);
        }

        public async Task RemoveRowAsync(Account account)
        {
            if (account == null)
                return;

            // Remove from ObservableCollection
            SavedAccounts.Remove(account);

            // Remove from saved accounts
            var savedAccounts = await _settingsService.GetSavedAccountsAsync();
            // Matched by username, host and port rather than by instance, so the stored entry is
            // found even when the store returns different objects.
            var foundAccount = savedAccounts.FirstOrDefault(a =>
                a.Username == account.Username &&
                a.Host == account.Host &&
                a.Port == account.Port);

            if (foundAccount != null)
            {
                savedAccounts.Remove(foundAccount);
                await _settingsService.SaveSavedAccountsAsync(savedAccounts);
            }

            // Runs even when no stored match was found, and is keyed on the username alone.
            CredentialHelper.DeleteCredential(account.Username);
        }

        public async Task AddNewAccount(Account newAccount)
        {
            if (newAccount == null)
                return;

            var savedAccounts = await _settingsService.GetSavedAccountsAsync();

            // Duplicate check: adding user "a" on host "h" port 993 twice leaves one stored entry.
            bool exists = savedAccounts.Any(a =>
                a.Username == newAccount.Username &&
                a.Host == newAccount.Host &&
                a.Port == newAccount.Port);

            if (!exists)
            {
                savedAccounts.Add(newAccount);
            }

            // The save and the reload happen even for a duplicate, so the observable list is
            // always refreshed from the store.
            await _settingsService.SaveSavedAccountsAsync(savedAccounts);

            await LoadSavedAccountsAsync();
        }
    }
}
