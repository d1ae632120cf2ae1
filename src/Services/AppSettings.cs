/*
 * Plain settings data holding the last opened account and lists of recent and saved accounts,
 * where each account is a username, host and port.
 */
using Aspose.Email.Clients.Imap;
using System.Collections.Generic;
using System.Net.Mail;

namespace EvroFen.Services
{
    public class AppSettings
    {
        public Account? LastOpenedAccount { get; set; }
        public List<Account> RecentAccounts { get; set; } = new();
        public List<Account> SavedAccounts { get; set; } = new();
    }

    public class Account
    {
        public string Username { get; set; }
        public string Host { get; set; }
        public int Port { get; set; }
    }
}
