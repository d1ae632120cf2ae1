/*
 * Collects mailbox connection settings from bound input fields into a list of MailboxInfo entries.
 * AddMailbox copies the current field values into a new entry and then clears the fields back to
 * their defaults.
 */
using Avalonia.Controls;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvroFen.Models;
using System.Collections.ObjectModel;

namespace EvroFen.ViewModels
{
    public partial class MailboxViewModel : ObservableObject
    {
        [ObservableProperty] private string server;

        [ObservableProperty] private int port = 993;

        [ObservableProperty] private bool useProxy;

        [ObservableProperty] private string proxyServer;

        [ObservableProperty] private int proxyPort;

        [ObservableProperty] private string emailAddress;

        [ObservableProperty] private string selectedServerType = "ImapMulti";

        [ObservableProperty] private MailboxInfo selectedMailbox;

        public ObservableCollection<MailboxInfo> Mailboxes { get; } = new();

        [RelayCommand]
        public void AddMailbox()
        {

            // Nothing is checked before copying, so blank server or address values are added as
            // they are.
            var mailbox = new MailboxInfo
            {
                Server = Server,
                Port = Port,
                UseProxy = UseProxy,
                ProxyServer = ProxyServer,
                ProxyPort = ProxyPort,
                EmailAddress = EmailAddress
            };
            Mailboxes.Add(mailbox);
            // Runs after the entry is built so that it holds the values that were typed in.
            ClearInputs();
        }

        [RelayCommand]
        public void RemoveMailbox(MailboxInfo mailbox)
        {
            if (mailbox != null)
            {
                // If the mailbox is not in the list, Remove does nothing.
                Mailboxes.Remove(mailbox);
            }
        }

        [RelayCommand]
        public void ServerTypeChanged(string serverType)
        {
            // The chosen server type is only stored here and is not copied into new MailboxInfo
            // entries.
            SelectedServerType = serverType;

        }

        public void ClearInputs()
        {
            Server = string.Empty;
            // Resets to the same port default as the field, and leaves the server type and
            // selected mailbox as they were.
            Port = 993;
            UseProxy = false;
            ProxyServer = string.Empty;
            ProxyPort = 0;
            EmailAddress = string.Empty;
        }
    }
}
