/*
 * Collects IMAP account details in a dialog, checks them against the server and reports the
 * outcome through Result and TreeNode for the caller to read after the window closes. The window
 * keeps itself vertically positioned whenever it opens or changes height. Blur of the email box or
 * the Find button looks up a server address from the email. On Add, fields are validated and a
 * shared App.ImapClient is built and its credentials checked off the UI thread. Outside validation
 * mode, a folder tree is then loaded from settings or built from the server.
 */
using System;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Platform;
using Avalonia.Reactive;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Imap;
using EvroFen.Helpers;
using static EvroFen.Helpers.Enums;
using EvroFen.Models;
using EvroFen.Services;
using EvroFen.ViewModels;

namespace EvroFen.Views;

public partial class AddEmailAccountWindow : Window
{
    public readonly ISettingsService _settingsService;

    /// <summary>
    /// Stays Cancel unless the credential check succeeds, so closing by any other path reports
    /// Cancel.
    /// </summary>
    public DialogResult Result { get; set; } = DialogResult.Cancel;
    /// <summary>
    /// Replaced on a successful non-validation Add by the stored tree or by one built from the
    /// server.
    /// </summary>
    public TreeNode TreeNode { get; set; } = new TreeNode();
    /// <summary>
    /// When true, a successful Add saves the credential and closes without loading any folder tree.
    /// </summary>
    public bool IsValidationMode { get; set; }

    // For the XAML loader
    public AddEmailAccountWindow()
    {
        InitializeComponent();
    }

    public AddEmailAccountWindow(ISettingsService settingsService, bool isValidationMode = false)
    {
        InitializeComponent();
        DataContext = new AddEmailAccountViewModel();
        _settingsService = settingsService;
        IsValidationMode = isValidationMode;

        // Height can change after opening as content expands, so the window is repositioned on
        // every height change as well as on open.
        this.GetObservable(HeightProperty).Subscribe(new AnonymousObserver<double>(_ => CenterVertically()));

        Opened += (_, _) => CenterVertically();
    }

    /// <summary>
    /// Leaves X untouched and does nothing before the window has a TopLevel with screens. The 100
    /// shifts it above true centre: a working area at Y=0 with Height 1080 and a 600-high window
    /// gives 0 - 100 + 480/2 = 140.
    /// </summary>
    private void CenterVertically()
    {
        if (VisualRoot is not TopLevel topLevel || topLevel.Screens is null)
            return;

        var screen = topLevel.Screens.ScreenFromVisual(this);
        if (screen is null)
            return;

        var workingArea = screen.WorkingArea;
        var centerY = workingArea.Y - 100 + (workingArea.Height - (int)Height) / 2;

        Position = new PixelPoint(Position.X, centerY);
    }

    /// <summary>
    /// Each early return restores the loading flag and the arrow cursor itself, because those
    /// returns come before the try whose finally would otherwise do it.
    /// </summary>
    private async void AddButton_Click(object sender, RoutedEventArgs e)
    {
        if (DataContext is AddEmailAccountViewModel viewModel)
        {
            viewModel.IsLoading = true;
            Cursor = new Cursor(StandardCursorType.Wait);

            if (string.IsNullOrWhiteSpace(textBoxEmail.Text) ||
                string.IsNullOrWhiteSpace(textBoxPassword.Text) ||
                string.IsNullOrWhiteSpace(imapServer.Text) ||
                string.IsNullOrWhiteSpace(imapPort.Text))
            {
                await MessageBox.ShowAsync((Window)VisualRoot, "Please fill in all required fields", "Validation Error", false, "OK");
                viewModel.IsLoading = false;
                Cursor = new Cursor(StandardCursorType.Arrow);
                return;
            }

            // The port is parsed here only to reject non-numbers such as "99a", so the later
            // Convert.ToInt32 call receives numeric text.
            if (!int.TryParse(imapPort.Text, out _))
            {
                await MessageBox.ShowAsync((Window)VisualRoot, "Please enter a valid port number", "Validation Error", false, "OK");
                viewModel.IsLoading = false;
                Cursor = new Cursor(StandardCursorType.Arrow);
                return;
            }

            try
            {
                // Assigned to the shared App.ImapClient rather than a local, so the validated
                // client remains available to other code after the dialog closes.
                App.ImapClient = new ImapClient(
                    imapServer.Text,
                    Convert.ToInt32(imapPort.Text),
                    textBoxEmail.Text,
                    textBoxPassword.Text
                );
                App.ImapClient.SecurityOptions = SecurityOptions.Auto;
                App.ImapClient.Timeout = 100000000;
                App.ImapClient.ConnectionsQuantity = Math.Min(Environment.ProcessorCount, 5);
                App.ImapClient.UseMultiConnection = MultiConnectionMode.Disable;

                try
                {
                    viewModel.LoadingMessage = "Validating credentials...";
                    // Credential validation runs on a worker thread so the window stays responsive
                    // and the loading message remains visible.
                    var isValid = await Task.Run(() => App.ImapClient.ValidateCredentials());

                    if (isValid)
                    {
                        if (IsValidationMode)
                        {
                            CredentialHelper.SaveCredential(textBoxEmail.Text, textBoxPassword.Text);
                        }
                        else
                        {
                            // Outside validation mode, storing the credential is optional and
                            // follows the view model's SaveCredentials flag.
                            if (viewModel.SaveCredentials)
                            {
                                CredentialHelper.SaveCredential(textBoxEmail.Text, textBoxPassword.Text);
                            }
                            viewModel.LoadingMessage = "Loading, it may take a few minutes...";
                            // A previously stored tree for this address is preferred; the server
                            // is walked for folders only when none comes back.
                            TreeNode = await _settingsService.LoadTree(textBoxEmail.Text);
                            if (TreeNode is not null)
                            {
                                await ImapHelper.AssignIconsAsync(TreeNode);
                            }
                            else
                            {
                                TreeNode = await ImapHelper.PopulateTreeAsync(App.ImapClient);
                            }
                        }
                        // Result is set before Close so the caller reads Ok once the dialog ends.
                        Result = DialogResult.Ok;
                        Close();
                    }
                    else
                    {
                        viewModel.IsLoading = false;
                        await MessageBox.ShowAsync((Window)VisualRoot, "Please check your username / password. If it is Correct then check the settings that need to be enabled", "Message", false, "OK");
                    }
                }
                catch (Exception ex)
                {
                    viewModel.IsLoading = false;
                    await MessageBox.ShowAsync((Window)VisualRoot, "Please check your username / password. If it is Correct then check the settings that need to be enabled\n" + ex.Message, "Message", false, "OK");
                }
            }
            catch (Exception)
            {
                viewModel.IsLoading = false;
                await MessageBox.ShowAsync((Window)VisualRoot, "Failed to initialize IMAP client. Please check your connection.", "Connection Error", false, "OK");
            }
            finally
            {
                viewModel.IsLoading = false;
                Cursor = new Cursor(StandardCursorType.Arrow);
            }
        }
    }

    private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }

    private void CloseButton_Click(object? sender, RoutedEventArgs e)
    {
        Close();
    }

    private async void FindButton_Click(object? sender, RoutedEventArgs e)
    {
        await GetImapServer();
    }

    private async void HelpButton_Click(object? sender, RoutedEventArgs e)
    {
        await FileHelper.OpenUrl("https://www.nordelix.example/imap-account-settings.php");
    }

    private async void TextBox_LostFocus(object? sender, RoutedEventArgs e)
    {
        await GetImapServer();
    }

    /// <summary>
    /// Shared by the Find button and by the email box losing focus. Empty text is skipped silently,
    /// while text that fails the format check produces a message. The finding and loading flags are
    /// cleared at the end on every path.
    /// </summary>
    private async Task GetImapServer()
    {
        if (DataContext is AddEmailAccountViewModel viewModel)
        {
            if (!string.IsNullOrEmpty(textBoxEmail.Text))
            {
                if (IsValidEmail(textBoxEmail.Text))
                {
                    try
                    {
                        viewModel.IsFinding = true;
                        viewModel.IsLoading = true;
                        viewModel.LoadingMessage = "Fetching Imap server address...";
                        var server = await ImapServerFinder.FindImapServerAsync(textBoxEmail.Text);
                        // An empty lookup result opens the expanded settings so the server can be
                        // typed in by hand.
                        if (!string.IsNullOrEmpty(server))
                        {
                            imapServer.Text = server;
                        }
                        else
                        {
                            viewModel.IsExpanded = true;
                            await MessageBox.ShowAsync((Window)VisualRoot, "Failed to get IMAP Server name. Please enter it mannually.", "Failed", false, "OK");
                        }
                    }
                    catch (Exception ex)
                    {
                        viewModel.IsExpanded = true;
                        await MessageBox.ShowAsync((Window)VisualRoot, "Failed to get IMAP Server name:" + ex.Message, "Failed", false, "OK");
                    }
                }
                else
                {
                    await MessageBox.ShowAsync((Window)VisualRoot, "Please enter a valid email address.", "Failed", false, "OK");
                }
            }
            viewModel.IsFinding = false;
            viewModel.IsLoading = false;
        }
    }

    private bool IsValidEmail(string email)
    {
        var emailRegex = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
        return Regex.IsMatch(email, emailRegex);
    }
}
