/*
 * Backs an about window with three bindable text properties and commands that pass a web address
 * or mailto link to the operating system shell. CommunityToolkit source generators turn the fields
 * into notifying properties and each method into a command. Every launch uses shell execution so
 * the system's default browser or mail client opens the target. Any exception is swallowed, so a
 * failed launch leaves the window unchanged.
 */
using Avalonia.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using System;
using System.Diagnostics;

namespace EvroFen.ViewModels
{
    public partial class AboutWindowViewModel : ViewModelBase
    {
        [ObservableProperty]
        private string _productName = "NordeLix IMAP Backup Tool";

        [ObservableProperty]
        private string _version = "3.2.0";

        [ObservableProperty]
        private string _copyright = "© 2025 NordeLix Software (P) LTD. All rights reserved";

        public AboutWindowViewModel()
        {
        }

        /// <summary>
        /// Generated as OpenLinkCommand; the command parameter is the target handed to the shell.
        /// </summary>
        [RelayCommand]
        private void OpenLink(string link)
        {
            // A null parameter does nothing rather than starting a process with no file name.
            if (link != null)
            {
                try
                {
                    // UseShellExecute makes the shell open the target with its registered handler
                    // instead of running it as an executable.
                    Process.Start(new ProcessStartInfo
                    {
                        FileName = link,
                        UseShellExecute = true
                    });
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// The sender parameter is not read; it only gives the generated command a parameter.
        /// </summary>
        [RelayCommand]
        public void WebsiteTileClicked(object sender)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = "https://www.nordelix.com",
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
            }
        }

        [RelayCommand]
        public void SalesTileClicked(object sender)
        {
            try
            {
                string email = "sales@nordelix.com";
                // The mailto: scheme makes the shell open the default mail client addressed to
                // this recipient.
                string mailtoLink = $"mailto:{email}";

                Process.Start(new ProcessStartInfo
                {
                    FileName = mailtoLink,
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
            }
        }

        [RelayCommand]
        public void SupportTileClicked(object sender)
        {
            try
            {
                string email = "support@nordelix.com";
                string mailtoLink = $"mailto:{email}";

                Process.Start(new ProcessStartInfo
                {
                    FileName = mailtoLink,
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
            }
        }
    }
}
