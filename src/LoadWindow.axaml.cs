/*
 * Shows a loading dialog that checks an account's stored credentials against its IMAP server and
 * then gets the account's folder tree. LoadAccountAsync creates the shared App.ImapClient,
 * validates it off the UI thread, and takes the tree from the settings service, building it from
 * the server when none is saved. Progress text goes through the LoadWindowViewModel set as
 * DataContext, and the caller reads Result and TreeNode after the window closes.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Clients;
using EvroFen.Services;
using System;
using System.Threading.Tasks;
using EvroFen.ViewModels;
using EvroFen.Helpers;
using EvroFen.Models;
using static EvroFen.Helpers.Enums;
using Avalonia.Threading;
using EvroFen.Views;
using System.Diagnostics.CodeAnalysis;
using Avalonia.Input;
using System.Threading;

namespace EvroFen
{
    public partial class LoadWindow : Window 
    {
        public readonly ISettingsService _settingsService;
        public bool IsCredValid {  get; set; }
        /// <summary>
        /// Set to Ok only when credentials validate and the tree loads; on every other path it
        /// keeps its default value.
        /// </summary>
        public DialogResult Result { get; set; }
        public Account Account { get; set; } = new Account();
        /// <summary>
        /// Starts as an empty node and is replaced only after successful validation.
        /// </summary>
        public TreeNode TreeNode { get; set; } = new TreeNode();

        // For the XAML loader
        public LoadWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The view model is assigned here because LoadAccountAsync does nothing unless DataContext
        /// is a LoadWindowViewModel.
        /// </summary>
        public LoadWindow(ISettingsService settingsService, Account account)
        {
            DataContext = new LoadWindowViewModel();
            _settingsService = settingsService;
            Account = account;
            InitializeComponent();
        }

        private async void Window_Opened(object? sender, EventArgs e)
        {
            await LoadAccountAsync(_settingsService, Account);
        }

        public async Task LoadAccountAsync(ISettingsService settingsService, Account account)
        {
            if (DataContext is LoadWindowViewModel viewModel)
            {
                try
                {
                    await Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        viewModel.IsLoading = true;
                        viewModel.LoadMessage = "Validating credentials ...";
                    }, DispatcherPriority.Background);

                    // The client and everything after it are set up only when the lookup yields a
                    // user and password pair; otherwise control falls through to closing the
                    // window.
                    if (CredentialHelper.GetCredential(account.Username) is var (user, password))
                    {
                        App.ImapClient = new ImapClient
                        {
                            Username = account.Username,
                            Password = password,
                            Host = account.Host,
                            Port = account.Port,
                            SecurityOptions = SecurityOptions.Auto,
                            Timeout = 100000000,
                        };

                        // Validation runs on a thread-pool thread so the UI keeps showing the
                        // loading message; the outcome comes back through the IsCredValid
                        // property.
                        await Task.Run(delegate () { IsCredValid = App.ImapClient.ValidateCredentials(); });

                        if (IsCredValid)
                        {
                            await Dispatcher.UIThread.InvokeAsync(async () =>
                            {
                                viewModel.LoadMessage = "Loading folders ...";
                            }, DispatcherPriority.Background);

                            TreeNode = await Task.Run(async () => { return await settingsService.LoadTree(account.Username); });

                            // A null tree means nothing was saved for this username, so folders
                            // are fetched from the server; a saved tree only gets its icons
                            // reassigned.
                            if (TreeNode == null)
                            {
                                TreeNode = await ImapHelper.PopulateTreeAsync(App.ImapClient);
                            }
                            else
                            {
                                await ImapHelper.AssignIconsAsync(TreeNode);
                            }

                            Result = DialogResult.Ok;
                        }
                        else
                        {
                            await Dispatcher.UIThread.InvokeAsync(async () =>
                            {
                                viewModel.IsLoading = false;
                                await MessageBox.ShowAsync(
                                (Window)VisualRoot!,
                                "Please check your username / password. If it is Correct then check the settings that need to be enabled",
                                "Message",
                                false,
                                "OK");
                            });

                        }
                    }
                }
                catch (Exception ex)
                {
                    viewModel.IsLoading = false;
                    await MessageBox.ShowAsync(
                            (Window)VisualRoot!,
                            "Error: " + ex.Message,
                            "Exception",
                            false,
                            "OK");
                }

                // Reached after success, rejected credentials or a caught exception alike, so the
                // window closes once loading ends and the owner can inspect Result.
                viewModel.IsLoading = false;
                Close();
            }
        }
        private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // Lets the user move the window by pressing and dragging on the border.
            BeginMoveDrag(e);
        }
    }
}
