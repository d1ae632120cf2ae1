/*
 * Code-behind event handlers for the main view. They connect toolbar buttons, the folder tree, the
 * message list and context menus to `MainViewModel`, to the shared `App.ImapClient` and to modal
 * windows. Choosing a folder cancels any earlier load through the view model's `cts`/`Token` pair,
 * resets paging and loads the first page. Choosing a message fetches the full message with
 * `ImapHelper.FetchMessageAsync` and fills in its body and attachments. Opening, saving and
 * printing are blocked while `IsDemo` is true. Adding or reopening an account shows the tree the
 * dialog returned straight away, then refreshes it from the server in the background and saves it.
 */
using Avalonia.Controls;
using Avalonia.Interactivity;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using EvroFen.ViewModels;
using Aspose.Email.Mapi;
using Avalonia;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using DnsClient;
using EvroFen.Helpers;
using EvroFen.Models;
using EvroFen.Services;
using System.Net.Mail;
using Aspose.Email.Mime;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Controls.ApplicationLifetimes;
using System.Runtime.InteropServices;
using System.Diagnostics;
using System.Threading;
using System.Linq;
using System.Net.NetworkInformation;
using System.IO;
using Aspose.Email.Clients.Imap;
using Avalonia.Controls.Notifications;
using Avalonia.Animation.Easings;
using Avalonia.VisualTree;
using System.Net.Http;
using AvaloniaWebView;
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using Aspose.Email.Clients;
using TreeksLicensingLibrary2;
using Avalonia.Threading;
using Avalonia.Media.Imaging;
using EvroFen.Views;
using static EvroFen.Helpers.Enums;
using VisualExtensions = Avalonia.VisualTree.VisualExtensions;

namespace EvroFen.Views
{
    public partial class MainView : UserControl
    {
        /// <summary>
        /// Set by `OpenFile` and copied into both `MainViewModel` and `MainWindowViewModel`, so all
        /// three hold the same path.
        /// </summary>
        public string PSTFilePath { get; set; }
        public Enums.DialogResult Result { get; set; }
        /// <summary>
        /// Starts as true, so the gated actions stay blocked until the `Loaded` handler copies the
        /// real value from `MainWindow`. The open-attachment, save-attachment, save-message and
        /// print handlers all check it first.
        /// </summary>
        public bool IsDemo = true;
        public TreeNode TreeNode { get; set; } = new TreeNode();
       
        public MainView()
        {
            InitializeComponent();

            // `VisualRoot` is only set once the view is attached to a window, so the demo flag is
            // read on `Loaded` rather than in the constructor. The lambda is marked async but
            // awaits nothing.
            Loaded += async (sender, eventArgs) =>
            {
                if (this.VisualRoot is MainWindow mainWindow)
                {
                    IsDemo = mainWindow.IsDemo;
                    // Passes the same flag on to the view model, so bindings there agree with the
                    // checks made in this class.
                    if (DataContext is MainViewModel viewmodel)
                    {
                        viewmodel.IsDemo = IsDemo;
                    }
                }
            };
        }

        private async void OpenFileButton_Click(object sender, RoutedEventArgs e)
        {
            // The storage provider comes from the top level found from `App.TopLevel`, not from
            // this control.
            var topLevel = TopLevel.GetTopLevel(App.TopLevel);

            if (topLevel is not null)
            {
                var storageProvider = topLevel.StorageProvider;

                // Start async operation to open the dialog.
                var files = await storageProvider.OpenFilePickerAsync(new FilePickerOpenOptions
                {
                    Title = "Open PST File",
                    FileTypeFilter = new List<FilePickerFileType>
                    {
                        new FilePickerFileType("PST File")
                        {
                            // Both letter cases are listed, because pattern matching can be
                            // case-sensitive on some file systems.
                            Patterns = new[] { "*.pst", "*.PST" },
                            MimeTypes = new[] { "application/octet-stream" }
                        }
                    },
                    AllowMultiple = false
                });

                // The list is empty when the user cancels the picker, and then nothing is opened.
                if (files.Count >= 1)
                {
                    // `AbsolutePath` is percent-encoded, so it is unescaped first; for example
                    // `/home/u/My%20Mail.pst` becomes `/home/u/My Mail.pst`.
                    await OpenFile(Uri.UnescapeDataString(files[0].Path.AbsolutePath));
                }
            }
        }

        private async void BuyButton_Click(object sender, RoutedEventArgs e)
        {
            await FileHelper.OpenUrl("https://www.vendor.example/imap-backup-tool/purchase.php");
        }

        private async void ActivateButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.VisualRoot is MainWindow mainWindow)
            {
                // The dialog receives the licensing object that the main window holds in `tlli`.
                ActivateWindow activateWindow = new ActivateWindow(mainWindow.tlli);
                await activateWindow.ShowDialog(mainWindow);
                // On a successful activation the main window's `Exit` flag is set and the window
                // is closed. Any other result leaves everything as it was.
                if (activateWindow.Result == Enums.DialogResult.Ok)
                {
                    mainWindow.Exit = true;
                    mainWindow.Close();
                }
            }
        }

        private async void AboutButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.VisualRoot is MainWindow mainWindow)
            {
                AboutWindow aboutWindow = new AboutWindow();
                await aboutWindow.ShowDialog(mainWindow);
            }
        }

        private void SoftwareGuideButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // `UseShellExecute` must be true for .NET to hand a URL to the default browser;
                // otherwise `Process.Start` tries to run it as an executable.
                var processStartInfo = new ProcessStartInfo
                {
                    FileName = "https://www.vendor.example/imap-backup-tool/how-it-works.php",
                    UseShellExecute = true
                };
                // If the browser cannot be launched, the exception is swallowed and the user sees
                // nothing.
                Process.Start(processStartInfo);
            }
            catch (Exception)
            {

            }
        }

        private async void OfflineActivationButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.VisualRoot is MainWindow mainWindow)
            {
                OfflineLicenseWindow activateWindow = new OfflineLicenseWindow(mainWindow.tlli);
                await activateWindow.ShowDialog(mainWindow);
                // Unlike online activation, a successful offline activation sets `Exit` but does
                // not close the window here.
                if (activateWindow.Result == DialogResult.Ok)
                {
                    mainWindow.Exit = true;
                }
            }
        }

        private async void TreeView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (DataContext is MainViewModel viewModel)
            {
                // The loading flag is raised even when the selection was cleared, and it is
                // lowered again at the end of the method in every path.
                viewModel.IsLoading = true;

                viewModel.SelectedNode = FolderTree.SelectedItem as TreeNode;
                if (viewModel.SelectedNode != null)
                {
                    // Cancels a page load still running for the previously selected folder, then
                    // disposes its source. The newly created source replaces it before the next
                    // load starts.
                    if (viewModel.cts != null)
                    {
                        await viewModel.cts.CancelAsync();
                        viewModel.cts.Dispose();
                    }

                    viewModel.cts = new CancellationTokenSource();
                    viewModel.Token = viewModel.cts.Token;

                    // Paging and both message lists are reset, so `LoadMoreCommand` starts again
                    // at the first page of the newly selected folder.
                    viewModel.LoadIndex = 0;
                    viewModel.PageOffset = 0;
                    viewModel.Messages.Clear();
                    viewModel.FilteredMessages.Clear();

                    // The token is captured locally. If another folder is selected during the
                    // await, `viewModel.Token` will already belong to the new source, but this
                    // check still sees the cancelled one.
                    var token = viewModel.Token;
                    try
                    {
                        await viewModel.LoadMoreCommand(sender);
                        // Throws when a newer selection cancelled this load, which skips
                        // auto-selecting a message; the catch below ignores the exception.
                        token.ThrowIfCancellationRequested();
                        // The first filtered message is auto-selected only while `LoadIndex` is 20
                        // or less after the first page has loaded.
                        if (viewModel.LoadIndex <= 20 && viewModel.FilteredMessages.Count > 0)
                        {
                            viewModel.SelectedMessage = viewModel.FilteredMessages[0];
                        }
                        // An empty folder, or one whose messages all fail the filters, sets
                        // `HasMessages` to false.
                        viewModel.HasMessages = viewModel.FilteredMessages.Count > 0;
                    }
                    catch (OperationCanceledException)
                    {

                    }

                }

                viewModel.IsLoading = false;
            }
        }
        /// <summary>
        /// Loads the full content of the chosen list item: body text, HTML body and the list of
        /// non-inline attachments.
        /// </summary>
        private async void ListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (DataContext is MainViewModel viewModel)
                {
                    // Signals any fetch still running for the previous message, then installs a
                    // fresh source. The stale fetch is detected by the check after the await.
                    viewModel.cts?.CancelAsync();
                    viewModel.cts = new CancellationTokenSource();

                    viewModel.Token = viewModel.cts.Token;
                    viewModel.Token.ThrowIfCancellationRequested();

                    // Attachments are cleared before anything else, so the panel is empty both
                    // when no message is selected and while the new one loads.
                    viewModel.Attachments.Clear();
                    viewModel.SelectedMessage = (MessageInfo?)ListView.SelectedItem;

                    if (viewModel.SelectedMessage != null)
                    {
                        viewModel.Token.ThrowIfCancellationRequested();
                        MapiMessage? message = null;
                        try
                        {
                            // The message is fetched by its IMAP unique id from the selected
                            // folder, identified by `EntryIdString`, using the shared
                            // `App.ImapClient`.
                            message = await ImapHelper.FetchMessageAsync(App.ImapClient,
                                viewModel.SelectedMessage.UniqueId, viewModel.SelectedNode.EntryIdString, viewModel.Token);
                        }
                        catch (OperationCanceledException)
                        {
                            
                        }
                        catch (Exception ex)
                        {
                            // On any other error the user sees the message text and `message`
                            // stays null, so no body is filled in.
                            await MessageBox.ShowAsync(VisualExtensions.GetVisualRoot(this) as Window, ex.Message, "Error", false, "OK");
                        }


                        // After the await, the result is dropped if this fetch was cancelled or if
                        // the list selection has already moved on, so a slow fetch cannot
                        // overwrite a newer message.
                        if (viewModel.Token.IsCancellationRequested ||
                            viewModel.SelectedMessage != (MessageInfo?)ListView.SelectedItem)
                        {
                            return;
                        }

                        if (message != null)
                        {
                            // Body and HTML are written onto the `MessageInfo` item itself, so
                            // they stay with that list entry after the selection changes.
                            viewModel.SelectedMessage.Body = message.Body;
                            viewModel.SelectedMessage.BodyHtml = message.BodyHtml;
                            // Only non-inline attachments count, so a message whose only
                            // attachments are embedded images reports `HasAttachment` as false.
                            viewModel.SelectedMessage.HasAttachment = message.Attachments.Any(a => !a.IsInline);

                            if (viewModel.SelectedMessage.HasAttachment)
                            {
                                foreach (MapiAttachment attachment in message.Attachments)
                                {
                                    // An attachment without a long file name still counts toward
                                    // `HasAttachment` but is not added to the list.
                                    if (!string.IsNullOrEmpty(attachment.LongFileName) && !attachment.IsInline)
                                    {
                                        viewModel.Attachments.Add(attachment);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (OperationCanceledException)
            {
                // Ignore cancellation
            }
            catch (Exception)
            {
               
            }
        }

        private void SearchBorder_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            if (sender is Control control)
            {
                // Opens whatever flyout is attached to the clicked control, here the search
                // border.
                FlyoutBase.ShowAttachedFlyout(control);
            }
        }

        private async void OpenAttachment_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (IsDemo)
                {
                    await MessageBox.ShowAsync(VisualExtensions.GetVisualRoot(this) as Window,
                        "Please purchase a suitable license to use this feature.", "Message", false, "OK");
                    return;
                }
                // The property pattern acts only when the sender is a `MenuItem` whose
                // `CommandParameter` is a `MapiAttachment`; any other sender does nothing.
                if (sender is MenuItem { CommandParameter: MapiAttachment attachment })
                {
                    await FileHelper.SaveAndOpenAttachment(attachment);
                }
            }
            catch (Exception ex)
            {
                // Any error from saving or launching the attachment is shown to the user instead
                // of being thrown.
                await MessageBox.ShowAsync(VisualExtensions.GetVisualRoot(this) as Window, ex.Message, "Error", false, "OK");
            }
        }

        private async void SaveAttachment_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (IsDemo)
                {
                    await MessageBox.ShowAsync(VisualExtensions.GetVisualRoot(this) as Window,
                        "Please purchase a suitable license to use this feature.", "Message", false, "OK");
                    return;
                }
                var topLevel = TopLevel.GetTopLevel(App.TopLevel);

                if (sender is MenuItem { CommandParameter: MapiAttachment attachment })
                {
                    // For `report.pdf` this gives `.pdf`, which leads to the filter label `PDF
                    // File` and the pattern `*.pdf`. A name with no extension gives an empty
                    // string, so the label becomes ` File` and the pattern `*`.
                    var defaultExtension = Path.GetExtension(attachment.FileName);
                    var storageProvider = topLevel.StorageProvider;

                    var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                    {
                        Title = "Save Attachment",
                        SuggestedFileName = attachment.FileName,
                        DefaultExtension = defaultExtension,
                        ShowOverwritePrompt = true,
                        FileTypeChoices = new List<FilePickerFileType>
                        {
                            new FilePickerFileType($"{defaultExtension.TrimStart('.').ToUpper()} File")
                            {
                                Patterns = new[] { $"*{defaultExtension}" },
                                MimeTypes = new[] { attachment.MimeTag }
                            }
                        }
                    });
                    if (file != null)
                    {
                        // The stream is disposed asynchronously after `Save` writes the attachment
                        // into it, which closes the chosen file.
                        await using var stream = await file.OpenWriteAsync();
                        attachment.Save(stream);
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBox.ShowAsync(VisualExtensions.GetVisualRoot(this) as Window, ex.Message, "Error", false, "OK");
            }
        }

        private async void SaveMessage_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (IsDemo)
                {
                    await MessageBox.ShowAsync(VisualExtensions.GetVisualRoot(this) as Window,
                        "Please purchase a suitable license to use this feature.", "Message", false, "OK");
                    return;
                }
                var topLevel = TopLevel.GetTopLevel(App.TopLevel);

                if (sender is MenuItem { CommandParameter: MessageInfo message })
                {
                    var subject = message.Subject;
                    // A null or empty subject is replaced with `(no subject)` as the suggested
                    // file name.
                    if (subject == "" || subject == null)
                    {
                        subject = "(no subject)";
                    }
                    else
                    {
                        // Each character that is invalid in a file name on the current platform is
                        // replaced by splitting on it and joining with `_`. For example, `Q1/Q2
                        // plan` becomes `Q1_Q2 plan`.
                        subject = string.Join("_", subject.Split(System.IO.Path.GetInvalidFileNameChars()));
                    }

                    // The suggestion is cut to its first 25 characters, so a 40-character subject
                    // keeps only 25 of them.
                    var subjectTrimmed = subject.Length > 25 ? subject.Substring(0, 25) : subject;

                    var defaultExtension = ".eml";

                    var storageProvider = topLevel.StorageProvider;
                    // EML is listed first and is the default extension; five more formats can be
                    // chosen.
                    var file = await storageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
                    {
                        Title = "Save Message",
                        SuggestedFileName = subjectTrimmed,
                        DefaultExtension = defaultExtension,
                        ShowOverwritePrompt = true,
                        FileTypeChoices = new List<FilePickerFileType>
                        {
                            new FilePickerFileType($"{defaultExtension.TrimStart('.').ToUpper()} Format")
                            {
                                Patterns = new[] { $"*{defaultExtension}" }
                            },
                            new FilePickerFileType("EMLX Format")
                            {
                                Patterns = new[] { "*.emlx" }
                            },
                            new FilePickerFileType("MSG Format")
                            {
                                Patterns = new[] { "*.msg" }
                            },
                            new FilePickerFileType("HTML Format")
                            {
                                Patterns = new[] { "*.html" }
                            },
                            new FilePickerFileType("MHTML Format")
                            {
                                Patterns = new[] { "*.mhtml" }
                            },
                            new FilePickerFileType("Outlook Template Format")
                            {
                                Patterns = new[] { "*.oft" }
                            }
                        }
                    });
                    if (file != null)
                    {
                        var mainViewModel = DataContext as MainViewModel;

                        if (mainViewModel != null)
                        {
                            // The full message is fetched again by unique id and folder, using the
                            // view model's client and the token of the current selection. If that
                            // selection is cancelled, the fetch throws and the error is shown
                            // below.
                            var mapiMessage = await ImapHelper.FetchMessageAsync(mainViewModel.ImapClient,
                                message.UniqueId, mainViewModel.SelectedNode.EntryIdString, mainViewModel.cts.Token);

                            await using var stream = await file.OpenWriteAsync();
                            // The output format follows the extension of the name the user typed
                            // or picked, compared without regard to case. An unknown or missing
                            // extension falls back to EML.
                            var extension = System.IO.Path.GetExtension(file.Name);

                            switch (extension.ToLowerInvariant())
                            {
                                case ".emlx":
                                    mapiMessage.Save(stream, Aspose.Email.SaveOptions.DefaultEmlx);
                                    break;

                                case ".msg":
                                    mapiMessage.Save(stream, Aspose.Email.SaveOptions.DefaultMsgUnicode);
                                    break;

                                case ".html":
                                    mapiMessage.Save(stream, Aspose.Email.SaveOptions.DefaultHtml);
                                    break;

                                case ".mhtml":
                                    mapiMessage.Save(stream, Aspose.Email.SaveOptions.DefaultMhtml);
                                    break;
                                case ".oft":
                                    mapiMessage.Save(stream, Aspose.Email.SaveOptions.DefaultOft);
                                    break;

                                default:
                                    mapiMessage.Save(stream, Aspose.Email.SaveOptions.DefaultEml);
                                    break;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                await MessageBox.ShowAsync(VisualExtensions.GetVisualRoot(this) as Window, ex.Message, "Error", false, "OK");
            }
        }

        private async void PrintMessage_Click(object? sender, RoutedEventArgs e)
        {
            try
            {
                if (IsDemo)
                {
                    await MessageBox.ShowAsync(VisualExtensions.GetVisualRoot(this) as Window,
                        "Please purchase a suitable license to use this feature.", "Message", false, "OK");
                    return;
                }
                if (DataContext is MainViewModel viewModel)
                {
                    // Runs the browser's print dialog inside the view model's `MailViewer` web
                    // view. Failures are ignored without telling the user.
                    await viewModel.MailViewer.ExecuteScriptAsync("window.print()");
                }
            }
            catch (Exception)
            {
                
            }
        }

        private async void ClearQuickFiltersButton_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel viewModel)
            {
                // Clears all three quick filters and sets `LoadIndex` back to zero. The method is
                // marked async but awaits nothing.
                viewModel.IsReadChecked = false;
                viewModel.IsUnreadChecked = false;
                viewModel.IsHasAttachmentsChecked = false;
                viewModel.LoadIndex = 0;
            }
        }

        /// <summary>
        /// Records the chosen path, pushes it to both view models and expands the first folder
        /// node. Errors, such as an empty tree making `Items[0]` throw, are shown in a message box.
        /// </summary>
        private async Task OpenFile(string pstFilePath)
        {
            var window = this.VisualRoot as MainWindow;
            try
            {
                PSTFilePath = pstFilePath;

                if (DataContext is MainViewModel viewModel)
                {
                    viewModel.PstFilePath = PSTFilePath;
                }

                // Expand the first node
                TreeViewItem item = FolderTree.ContainerFromItem(FolderTree.Items[0]) as TreeViewItem ?? new TreeViewItem();
                // When the first item has no realized container, a detached `TreeViewItem` takes
                // its place. This keeps the line from throwing, but expanding it changes nothing
                // on screen.
                item.IsExpanded = true;

                if (window.DataContext is MainWindowViewModel mainWindowViewModel)
                {
                    mainWindowViewModel.PstFilePath = PSTFilePath;
                }
            }
            catch (Exception ex)
            {
                await MessageBox.ShowAsync(window, ex.Message, "Error", false, "OK");
            }
        }

        private async void AddAccountMenuItem_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel viewModel)
            {
                // The dialog receives the settings service, and `false` is passed as its second
                // argument.
                var window = new AddEmailAccountWindow(viewModel._settingsService, false);
                await window.ShowDialog(VisualRoot as Window);
                if (window.Result == DialogResult.Ok)
                {
                    // The account's identity is read from the shared `App.ImapClient` after the
                    // dialog closes, not from the dialog itself.
                    Account account = new Account()
                    {
                        Username = App.ImapClient.Username,
                        Host = App.ImapClient.Host,
                        Port = App.ImapClient.Port
                    };

                    var accounts = await viewModel._settingsService.GetSavedAccountsAsync();

                    // An account counts as a duplicate when `Username`, `Host` and `Port` all
                    // match. Duplicates are not added again, but the steps after this still run.
                    if (!accounts.Any(a => a.Username == account.Username && a.Host == account.Host &&
                                           a.Port == account.Port))
                    {
                        accounts.Add(account);
                        await viewModel._settingsService.SaveSavedAccountsAsync(accounts);
                    }

                    // The tree returned by the dialog is shown first, so folders appear before the
                    // background refresh finishes.
                    await viewModel.PopulateTree(window.TreeNode, true);

                    // Records this as the last opened account and caches its tree under the
                    // username for later loads.
                    await viewModel._settingsService.SaveLastOpenedAccountAsync(account);
                    await viewModel._settingsService.SaveTree(account.Username, window.TreeNode);
                    viewModel.ImapClient = App.ImapClient;
                    // The recent-accounts list is rebuilt from the settings service, so it
                    // reflects what is now saved.
                    viewModel.RecentAccounts.Clear();
                    var recents = await viewModel._settingsService.GetRecentAccountsAsync();
                    foreach (var recentAccount in recents)
                    {
                        viewModel.RecentAccounts.Add(recentAccount);
                    }

                    // Fire-and-forget: the folder tree is rebuilt from the server off the UI
                    // thread. It is then applied on the UI thread and saved, replacing the cached
                    // copy. Exceptions inside this task are not observed.
                    _ = Task.Run(async () => 
                    {
                         var updatedTree = await ImapHelper.PopulateTreeAsync(App.ImapClient);
                         await Dispatcher.UIThread.Invoke(async () =>
                         {
                             await viewModel.PopulateTree(updatedTree, true);
                         });
                         await viewModel._settingsService.SaveTree(account.Username, updatedTree);
                    });
                }
            }
        }

        private async void ManageAccounts_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel viewModel)
            {
                var manageAccountsViewModel = new ManageAccountsViewModel(viewModel._settingsService);
                var window = new ManageAccountWindow
                {
                    DataContext = manageAccountsViewModel
                };
                await window.ShowDialog(VisualRoot as Window);
                // The chosen account is loaded only if the dialog left `SelectedAccount` set;
                // closing it without a choice does nothing.
                if (window.SelectedAccount != null)
                {
                    await LoadRecentAccount(window.SelectedAccount);
                }
            }
        }

        private async void ExportButton_Click(object? sender, RoutedEventArgs e)
        {
            if (DataContext is MainViewModel viewModel)
            {
                // Export opens only when at least one folder node is loaded. Otherwise the user is
                // asked to add an account first.
                if (viewModel.Nodes.Count > 0)
                {
                    var exportWindowViewModel = new ExportWindowViewModel(viewModel.Nodes);
                    var window = new ExportWindow
                    {
                        DataContext = exportWindowViewModel
                    };
                    await window.ShowDialog(VisualRoot as Window);
                }
                else
                {
                    await MessageBox.ShowAsync(VisualRoot as Window,
                        "Please click on add account button to select folder(s).", "Message", false, "OK");
                }
            }
        }

        private async void Username_Click(object? sender, RoutedEventArgs e)
        {
            // Recent-account menu items carry their `Account` as `DataContext`, and only such
            // items trigger a load.
            if ((sender as MenuItem)?.DataContext is Account account)
            {
                await LoadRecentAccount(account);
            }
        }

        async Task LoadRecentAccount(Account account)
        {
            if (DataContext is MainViewModel viewModel)
            {
                // The load dialog connects using the saved account. Only an `Ok` result switches
                // the view to it.
                var window = new LoadWindow(viewModel._settingsService, account);
                await window.ShowDialog(VisualRoot as Window);
                if (window.Result == DialogResult.Ok)
                {
                    viewModel.ImapClient = App.ImapClient;
                    // The cached tree from the dialog is applied at background priority on the UI
                    // thread, and its completion is awaited before the refresh task starts.
                    await Dispatcher.UIThread.InvokeAsync(async () =>
                    {
                        await viewModel.PopulateTree(window.TreeNode, true);
                    }, DispatcherPriority.Background);

                    // As when adding an account, the tree is then refreshed from the server in the
                    // background and saved. Here the second argument to `PopulateTree` is `false`
                    // for the refreshed tree, while `true` was passed for the cached one.
                    _ = Task.Run(async () =>
                    {
                        var updatedTree = await ImapHelper.PopulateTreeAsync(App.ImapClient);

                        await Dispatcher.UIThread.Invoke(async () =>
                        {
                            await viewModel.PopulateTree(updatedTree, false);
                        }, DispatcherPriority.Background);
                        await viewModel._settingsService.SaveTree(account.Username, updatedTree);
                    });
                }
            }
        }

        private async void BackupMultipleAccountButton_Click(object? sender, RoutedEventArgs e)
        {
            BackupMultipleWindow backupMultipleWindow = new BackupMultipleWindow();
            // The dialog gets the current recent-accounts collection, or null when the
            // `DataContext` is not a `MainViewModel`.
            backupMultipleWindow.DataContext = new BackupMultipleViewModel { Accounts = (DataContext as MainViewModel)?.RecentAccounts };
            await backupMultipleWindow.ShowDialog(this.VisualRoot as Window);
        }

        private async void BackupButton_Click(object? sender, RoutedEventArgs e)
        {
            WizardWindow wizardWindow = new WizardWindow();
            // Each run of the wizard starts with a new view model, so no state is carried over
            // from an earlier run.
            wizardWindow.DataContext = new WizardViewModel();
            await wizardWindow.ShowDialog(this.VisualRoot as Window);
        }
    }
}
