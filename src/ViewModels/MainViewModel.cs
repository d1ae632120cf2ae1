/*
 * View model for a mail browser window that holds the IMAP client, a folder tree, the message
 * lists and filter state, plus a WebView that shows the selected message body. The constructor
 * subscribes to application theme changes, builds the WebView bound to
 * SelectedMessage.DisplayBody, and starts loading recent accounts from the settings service
 * without waiting for them. PopulateTree replaces the tree, picks a folder and, when the root has
 * children, resets paging, after which LoadMoreCommand pages messages from that IMAP folder into
 * FilteredMessages on the UI thread. Theme changes recolor the listed messages, and Dispose
 * removes the theme handler.
 */
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using EvroFen.Helpers;
using EvroFen.Models;
using EvroFen.Services;
using Avalonia.Controls;
using Avalonia.Data;
using Avalonia.Data.Converters;
using Avalonia.Threading;
using AvaloniaWebView;
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Avalonia;

namespace EvroFen.ViewModels;

public partial class MainViewModel : ViewModelBase
{
    [ObservableProperty]
    public ImapClient imapClient;
    public CancellationTokenSource cts;
    /// <summary>
    /// LoadMoreCommand copies this token when it starts and checks only that copy.
    /// </summary>
    public CancellationToken Token;
    [ObservableProperty]
    private ObservableCollection<Account> recentAccounts;
    private ObservableCollection<Account> SavedAccounts;
    private readonly IPSTDataService _pstDataService;
    public readonly ISettingsService _settingsService;
    [ObservableProperty]
    private string _pstFilePath;
    [ObservableProperty]
    private bool _isDemo;
    [ObservableProperty]
    private bool _isLoading;
    [ObservableProperty]
    public bool _hasMessages;

    public ObservableCollection<MapiAttachment> Attachments { get; set; } = new ObservableCollection<MapiAttachment>();
    public ObservableCollection<TreeNode> Nodes { get; set; } = new ObservableCollection<TreeNode>();
    public ObservableCollection<MessageInfo> Messages { get; set; } = new ObservableCollection<MessageInfo>();
    public ObservableCollection<MessageInfo> FilteredMessages { get; set; } = new ObservableCollection<MessageInfo>();

    [ObservableProperty] private bool _isFoldersPaneOpen = true;
    [ObservableProperty] private TreeNode _selectedNode;
    [ObservableProperty] private MessageInfo _selectedMessage;
    [ObservableProperty] private EmailColorMapper _colorMapper = new EmailColorMapper();
    [ObservableProperty] private WebView _mailViewer;

    [ObservableProperty] private string _filterText = "";
    [ObservableProperty] private string _filterFrom = "";
    [ObservableProperty] private string _filterTo = "";
    [ObservableProperty] private string _filterSubject = "";
    [ObservableProperty] private string _filterCC = "";
    [ObservableProperty] private DateTimeOffset? _filterDateFrom = DateTimeOffset.Now;
    [ObservableProperty] private DateTimeOffset? _filterDateTo = DateTimeOffset.Now;
    [ObservableProperty] private bool _filterRead; // Default state
    [ObservableProperty] private bool _filterUnread; // Default state
    [ObservableProperty] private bool _filterHasAttachments;
    /// <summary>
    /// Zero-based page index passed to ListMessagesByPage; it advances by one per completed load,
    /// and PopulateTree resets it to zero.
    /// </summary>
    public int PageOffset { get; set; }
    /// <summary>
    /// Number of messages counted as loaded, compared against SelectedNode.Count to stop paging.
    /// </summary>
    public int LoadIndex { get; set; }

    #region checkbox
    [ObservableProperty]
    private bool _isReadChecked;

    [ObservableProperty]
    private bool _isUnreadChecked;

    [ObservableProperty]
    private bool _isHasAttachmentsChecked;

    /// <summary>
    /// Together with the Unread handler this keeps the two boxes exclusive; clearing the other box
    /// re-enters its handler with false, which does nothing, so the handlers do not loop.
    /// </summary>
    partial void OnIsReadCheckedChanged(bool value)
    {
        // If IsReadChecked is being checked, uncheck IsUnreadChecked
        if (value && IsUnreadChecked)
        {
            IsUnreadChecked = false;
        }
    }

    partial void OnIsUnreadCheckedChanged(bool value)
    {
        // If IsUnreadChecked is being checked, uncheck IsReadChecked
        if (value && IsReadChecked)
        {
            IsReadChecked = false;
        }
    }
    #endregion


    public MainViewModel(IPSTDataService pstDataService, ISettingsService settingsService)
    {
        ImapClient = App.ImapClient;
        RecentAccounts = new ObservableCollection<Account>();

        _pstDataService = pstDataService;
        _settingsService = settingsService;
        // The application-level event keeps a reference to this view model until Dispose
        // unsubscribes.
        Avalonia.Application.Current.ActualThemeVariantChanged += OnThemeChanged;
        InitializeMailViewer();
        // Not awaited, so RecentAccounts starts empty and fills in once the settings service
        // returns.
        LoadRecentAccountsAsync();
    }

    private async void LoadRecentAccountsAsync()
    {
        var accounts = await _settingsService.GetRecentAccountsAsync();
        RecentAccounts.Clear();
        foreach (var account in accounts)
        {
            RecentAccounts.Add(account);
        }
    }

    public void InitializeMailViewer()
    {
        try
        {
            MailViewer = new WebView();
            Binding binding = new() { Path = "SelectedMessage.DisplayBody", Source = this };
            // The converter is looked up by resource key; if it is missing, "as" yields null and
            // the body is bound without conversion.
            binding.Converter = Avalonia.Application.Current.FindResource("MailBodyThemeConverter") as IValueConverter;
            MailViewer.Bind(WebView.HtmlContentProperty, binding);
            // Every navigation in the viewer passes through OnNavigationStarting, which can send
            // user clicks to an external app.
            MailViewer.NavigationStarting += OnNavigationStarting;
        }
        catch (Exception)
        {
        }
    }

    private void OnThemeChanged(object sender, EventArgs e)
    {
        // The mapper's theme is set before the posted callback runs, so the colors computed there
        // use the new theme.
        ColorMapper.CurrentTheme = Avalonia.Application.Current.ActualThemeVariant;

        // Refresh message colors and body with new theme
        Dispatcher.UIThread.Post(() =>
        {
            foreach (var message in FilteredMessages)
            {
                // Reassign color for each message based on updated theme
                message.RandomColor = ColorMapper.GetColorForEmail(message.SenderEmail);
            }
            if (SelectedMessage != null)
            {
                // Force reload with updated theme
                SelectedMessage.Body = SelectedMessage.Body; // Trigger theme conversion
            }
        });
    }

    [RelayCommand]
    private async Task OpenFileAsync(object sender)
    {
    }

    [RelayCommand]
    public async Task SearchMessagesAsync(object sender)
    {
    }

    [RelayCommand]
    public async Task ClearFilters(object sender)
    {
        // Only the free text and the three flags are reset; the From, To, Subject, CC, date and
        // checkbox properties keep their values.
        FilterText = "";
        FilterRead = false;
        FilterUnread = false;
        FilterHasAttachments = false;
    }

    [RelayCommand]
    public async Task LoadMoreCommand(object sender)
    {
        // Stops when no folder is selected, the folder has no id, the folder's count is already
        // reached, or there is no client.
        if (SelectedNode == null || string.IsNullOrEmpty(SelectedNode.EntryIdString) || LoadIndex >= SelectedNode.Count || ImapClient == null)
            return;

        // A newer folder selection replaces Token: this load keeps checking its own
        var token = Token;
        try
        {
            token.ThrowIfCancellationRequested();
            IsLoading = true;

            await Task.Run(async () =>
            {
                token.ThrowIfCancellationRequested();

                // Explicitly reselect folder to recalibrate
                await ImapClient.SelectFolderAsync(SelectedNode.EntryIdString);

                var totalCount = ImapClient.CurrentFolder.TotalMessageCount;
                // Takes 20 or whatever remains on the server, whichever is smaller; for example,
                // with 45 messages and LoadIndex 40 this gives 5.
                var loadCount = Math.Min(20, Math.Min(totalCount - LoadIndex, totalCount));


                token.ThrowIfCancellationRequested();

                PageSettings pageSettings = new PageSettings();
                // Always requests a page of 20 at PageOffset; loadCount only decides whether the
                // page is added and how far LoadIndex moves.
                ImapPageInfo pageInfo = ImapClient.ListMessagesByPage(20, PageOffset, pageSettings);

                ImapMessageInfoCollection messageInfos = pageInfo.Items;
                token.ThrowIfCancellationRequested();
                if (loadCount > 0 && pageInfo.Items.Count > 0)
                {
                    foreach (var message in messageInfos)
                    {
                        try
                        {
                            token.ThrowIfCancellationRequested();
                            // Each add is marshalled to the UI thread and awaited in turn, so the
                            // bound collection changes on that thread in server order.
                            await Dispatcher.UIThread.InvokeAsync(async () =>
                            {
                                // Check folder again before adding
                                if (!token.IsCancellationRequested && ImapClient.CurrentFolder.Name == SelectedNode.EntryIdString)
                                {
                                    FilteredMessages.Add(await MessageInfo.FromImapMessageInfoAsync(message, ColorMapper));
                                }
                            });
                        }
                        catch (Exception)
                        {
                            // Ignore individual message errors silently
                        }
                    }

                    // Update LoadIndex only if cancellation wasn’t requested
                    if (!token.IsCancellationRequested)
                    {
                        // Continuing the example, LoadIndex goes from 40 to 45 and the page index
                        // moves on by one; a cancelled load leaves both unchanged, so the next
                        // call requests the same page again.
                        LoadIndex += loadCount;
                        PageOffset++;
                    }
                }
            }, token);
        }
        catch (OperationCanceledException)
        {
            // Cancellation reaches the caller, while any other error is swallowed; the finally
            // block runs in both cases.
            throw;
        }
        catch (Exception)
        {
            // Ignore errors silently
        }
        finally
        {
            // IsLoading stays true for 50 ms after the work ends, whether it succeeded, failed or
            // was cancelled.
            await Task.Delay(50);
            IsLoading = false;
        }
    }
    public async Task PopulateTree(TreeNode node, bool selectFirstNode = true)
    {
        if (node != null)
        {
            // Read before the tree is cleared so the earlier folder can be selected again.
            var lastSelectedNodeId = SelectedNode?.EntryIdString;
            Nodes.Clear();
            Nodes.Add(node);

            if (node.Nodes.Count > 0)
            {
                if (!selectFirstNode && !string.IsNullOrEmpty(lastSelectedNodeId))
                {
                    // Searches only the root's direct children by id; if no child matches,
                    // SelectedNode becomes null.
                    SelectedNode = node.Nodes.FirstOrDefault(n => n.EntryIdString == lastSelectedNodeId);
                }
                else
                {
                    // Prefers a child named Inbox, compared case-insensitively, and otherwise
                    // takes the first child.
                    SelectedNode = node.Nodes.FirstOrDefault(n => n.Name.Equals("Inbox", StringComparison.OrdinalIgnoreCase)) ?? node.Nodes[0];
                }
                // Paging and the list are reset only when the root has children; an empty root
                // leaves the earlier selection and messages in place.
                LoadIndex = 0;
                PageOffset = 0;
                FilteredMessages.Clear();
            }
        }
    }
    [RelayCommand]
    public async Task FilterMessages()
    {
        // Empties both message lists and restarts the load count.
        LoadIndex = 0;
        Messages.Clear();
        FilteredMessages.Clear();
        HasMessages = FilteredMessages.Count > 0; // Enable buttons if messages exist
        if (HasMessages)
        {
            SelectedMessage = FilteredMessages[0];
        }
    }

    private async void OnNavigationStarting(object sender, WebViewCore.Events.WebViewUrlLoadingEventArg e)
    {
        if (e.RawArgs != null)
        {
            bool isUserInitiated = false;
            Type argsType = e.RawArgs.GetType();
            // RawArgs is an object, so the flag is read by reflection; when the property is
            // absent, the navigation counts as not user initiated and goes ahead inside the
            // viewer.
            if (argsType.GetProperty("IsUserInitiated") != null)
            {
                isUserInitiated = (bool)argsType.GetProperty("IsUserInitiated").GetValue(e.RawArgs);
            }

            if (isUserInitiated)
            {
                // User-started navigation is stopped in the viewer and the URL is handed to
                // FileHelper.OpenUrl.
                e.Cancel = true;
                // Open in default app (e.g., browser)
                await Helpers.FileHelper.OpenUrl(e.Url.ToString());
            }
        }
    }
    public void Dispose()
    {
        // Removes the handler added in the constructor, so the application event no longer refers
        // to this instance.
        Avalonia.Application.Current.ActualThemeVariantChanged -= OnThemeChanged;
    }
}
