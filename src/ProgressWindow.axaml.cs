/*
 * Exports mail from an IMAP account while a progress window is shown, and closes the window when
 * the export ends. When the window opens, ExportDataAsync creates a "NordeLix" directory under the
 * chosen destination and names a log file there. It then sends the checked tree nodes down one of
 * three paths, chosen by format: one PST file per top-level node, MBOX output, or one file per
 * message. Each folder routine runs its blocking IMAP calls on a pool thread, pages through the
 * folder and sends every progress change to the UI thread. It then recurses into checked child
 * folders. All routines share App.ImapClient, the log path and the cancellation source, and they
 * handle folders strictly one after another because each routine selects its folder on that single
 * client.
 */
using Aspose.Email;
using Aspose.Email.Clients;
using Aspose.Email.Clients.Imap;
using Aspose.Email.Mapi;
using Aspose.Email.Storage.Mbox;
using Aspose.Email.Storage.Pst;
using Avalonia.Controls;
using static EvroFen.Helpers.Enums;
using EvroFen.Models;
using EvroFen.ViewModels;
using EvroFen.Views;
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using static System.Net.Mime.MediaTypeNames;

namespace EvroFen;

public partial class ProgressWindow : Window
{
    /// <summary>
    /// Path of the current export's log. ExportDataAsync sets it before any exporter runs. Every
    /// routine then opens the file in append mode for each entry and disposes it at once, so no
    /// handle stays open during the long-running export.
    /// </summary>
    private string LogFilePath;
    /// <summary>
    /// Created at the start of each export and cancelled by both cancel buttons. Its token goes to
    /// every exporter, which checks it between folders and between messages, so an IMAP call that
    /// is already running finishes first.
    /// </summary>
    private CancellationTokenSource cts;
    /// <summary>
    /// Outcome recorded before the window closes: Ok when the chosen exporter returns, Cancel when
    /// the user aborts, and Error when an exception escapes the exporter.
    /// </summary>
    public DialogResult Result { get; set; }
    /// <summary>
    /// Text that goes with a Cancel or Error result: a fixed sentence when the user confirms the
    /// abort, otherwise the Message of the exception that escaped.
    /// </summary>
    public string Error { get; set; }
    public ProgressWindow()
    {
        InitializeComponent();
    }

    /// <summary>
    /// Asks for confirmation and acts only on an Ok answer. It then cancels the token, flags the
    /// view model, records Cancel and closes the window at once, without waiting for the exporter
    /// to reach a cancellation check.
    /// </summary>
    private async void CloseButton_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is not ExportProgressViewModel viewModel)
            return;

        if (await MessageBox.ShowAsync(this, "Are you sure! you want to abort the backup process?", "Confirm", true, "Yes") == MessageBox.MessageBoxResult.Ok)
        {
            viewModel.ExportCompleted = "Aborting...";
            // The exporter throws OperationCanceledException at its next check. ExportDataAsync
            // catches it, logs the cancellation and sets Result to Cancel again.
            cts.Cancel();
            viewModel.IsCancelled = true;
            Error = "Process canceled by the user.";
            Result = DialogResult.Cancel;
            Close();
        }
    }

    /// <summary>
    /// Starts a window move from a pointer press on the Border, so the window can be dragged by
    /// that element.
    /// </summary>
    private void Border_PointerPressed(object sender, Avalonia.Input.PointerPressedEventArgs e)
    {
        BeginMoveDrag(e);
    }
    /// <summary>
    /// The export starts as soon as the window is shown, but only when the DataContext is an
    /// ExportProgressViewModel; otherwise nothing runs.
    /// </summary>
    private async void Window_Opened(object sender, EventArgs e)
    {
        if (DataContext is ExportProgressViewModel viewModel)
        {
            await ExportDataAsync(viewModel);
        }
    }
    /// <summary>
    /// Prepares the output directory and the log, then calls exactly one exporter, chosen by the
    /// ExportFormat string. The way that call ends is turned into Result and Error. Each of the
    /// three endings then falls through to clearing IsRunning and closing the window.
    /// </summary>
    private async Task ExportDataAsync(ExportProgressViewModel viewModel)
    {
        try
        {
            // A new source is created for each export. The cancel handlers read this field, so it
            // has to exist before any exporter receives its token.
            cts = new CancellationTokenSource();
            // All output, including the log, goes into a "NordeLix" subdirectory of the
            // destination. CreateDirectory does nothing when the directory already exists.
            string NordeLixDir = Path.Combine(viewModel.DestinationPath, "NordeLix");
            Directory.CreateDirectory(NordeLixDir);
            // The log name contains the local time with colons and slashes removed. For example, a
            // time shown as 14:05:09 gives "logs (140509 ).log". The exact text follows the
            // current culture's long time format. Two exports started in the same second share one
            // file, because every write appends.
            LogFilePath = NordeLixDir + "/logs" + $" ({DateTime.Now.ToLongTimeString().Replace(":", "").Replace("/", "")} )" + ".log";
            // Resets the bar to a 0–100 scale and shows a starting label on the UI thread, before
            // any folder routine sets its own maximum.
            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
            {
                    viewModel.ProgressMaximum = 100;
                    viewModel.ProgressValue = 0;
                    viewModel.CurrentFolderName = "Starting Export...";
            }, Avalonia.Threading.DispatcherPriority.Background);


            viewModel.IsRunning = true;

            // Format strings are matched exactly and with case. "pst" and the two MBOX names go to
            // container exporters. Every other value is treated as a per-message format, and its
            // lowercased text later becomes the file extension.
            if (viewModel.ExportFormat == "pst")
            {
                await ExportPstFile(NordeLixDir, viewModel, cts.Token);
            }
            else if (viewModel.ExportFormat == "SingleMBOX" || viewModel.ExportFormat == "SeparateMBOX")
            {
                await ExportToMbox(NordeLixDir, viewModel, cts.Token);

            }
            else
            {
                await StartExport(NordeLixDir, viewModel, cts.Token);
            }

            // Reached only when the exporter returns without throwing. The exporters catch most
            // folder and file errors themselves, so a log that ends with "Export Completed!" can
            // still hold error lines.
            using (StreamWriter sw = new StreamWriter(LogFilePath, true))
            {
                sw.WriteLine(DateTime.Now.ToString() + ":: [ Export Completed! ]");
            }

            Result = DialogResult.Ok;
        }
        catch (OperationCanceledException)
        {
            // Cancellation is rethrown through the nested Task.Run calls so that it arrives here.
            // This catch writes the final log line and sets Cancel, which may repeat what
            // CloseButton_Click already set.
            using (StreamWriter sw = new StreamWriter(LogFilePath, true))
            {
                sw.WriteLine(DateTime.Now.ToString() + ":: [ Cancelled By User! ]");
            }
            Result = DialogResult.Cancel;
        }
        catch (Exception ex)
        {
            // Any other exception that escapes, such as a failure to create the output directory
            // or to write the log, ends the export with Error and its message.
            Error = ex.Message;
            Result = DialogResult.Error;
        }
        // Runs after all three outcomes above: it clears the running flag and closes the window.
        viewModel.IsRunning = false;
        Close();

    }

    /// <summary>
    /// Handles the per-message formats. Each checked top-level node becomes a directory, named
    /// after the node, under the NordeLix directory. Each of its checked child folders is then
    /// exported into that directory by ExportEmailsFromFolder, one folder at a time.
    /// </summary>
    private async Task StartExport(string NordeLixDir, ExportProgressViewModel viewModel, CancellationToken token)
    {

        using (StreamWriter sw = new StreamWriter(LogFilePath, true))
        {
            sw.WriteLine(DateTime.Now.ToString() + ":: [ Export Format:" + viewModel.ExportFormat + " ]");
        }
        // IsNodeChecked also accepts a node whose own box is clear if any descendant is checked.
        // So a directory is created for the parent of a checked subfolder even when the parent
        // itself is not exported.
        foreach (var node in viewModel.Nodes.Where(IsNodeChecked))
        {

            using (StreamWriter sw = new StreamWriter(LogFilePath, true))
            {
                sw.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export For:" + Path.GetFileName(node.Name) + " ]");
            }

            viewModel.ExportCompleted = "Exporting file: " + node.Name;
            string filePath = Path.Combine(NordeLixDir, node.Name);

            Directory.CreateDirectory(filePath);
            foreach (var nd in node.Nodes)
            {
                // Cancellation is checked here once per child folder and again inside the folder
                // routine, so a cancel between folders stops before the next folder is touched.
                token.ThrowIfCancellationRequested();
                if (IsNodeChecked(nd))
                    await ExportEmailsFromFolder(nd, filePath, viewModel, token);
            }


        }
    }

    /// <summary>
    /// Writes each message of one folder as a separate file, then recurses into checked subfolders,
    /// so the directory tree mirrors the mailbox tree. The folder info is read on the caller's
    /// thread. The paging, fetching and saving run on a pool thread. An error on a single message
    /// only raises the failure count. An error for the whole folder is logged and swallowed, so
    /// sibling folders continue. Cancellation is rethrown.
    /// </summary>
    private async Task ExportEmailsFromFolder(TreeNode node, string filePath, ExportProgressViewModel viewModel, CancellationToken token)
    {
        if (!IsNodeChecked(node))
            return;

        int failed = 0;
        int count = 0;
        string exportFolder = Path.Combine(filePath, node.Name);
        // The folder's directory is created even when only a descendant is checked, so child
        // folders always have a parent path to be written into.
        Directory.CreateDirectory(exportFolder);
        var imapFolderInfo = App.ImapClient.GetFolderInfo(node.EntryIdString);
        // TotalMessageCount is the folder's full count before any date filter. It sizes the pages
        // and limits the processed count below.
        int itemCount = imapFolderInfo.TotalMessageCount;

        using (StreamWriter sw = new StreamWriter(LogFilePath, true))
        {
            sw.WriteLine($"{DateTime.Now}:: [ Exporting: {node.Name} ]");
        }

        await Task.Run(async () =>
        {
            try
            {
                // Messages are exported only when this folder itself is checked. A folder that is
                // included only because of a checked descendant skips straight to the recursion
                // below.
                if (node.IsChecked && itemCount > 0)
                {
                    token.ThrowIfCancellationRequested();

                    // The sequence numbers used later refer to the folder selected here on the
                    // shared client. For that reason folders must run one at a time, and children
                    // are visited only after this folder's paging loop ends.
                    App.ImapClient.SelectFolder(imapFolderInfo.Name);
                    // The page size is the batch size, capped by the folder size. For example, 250
                    // messages with a batch size of 100 are read in pages of 100, 100 and 50.
                    int itemsPerPage = Math.Min(itemCount, viewModel.BatchSize);

                    var settings = new PageSettings();
                    Aspose.Email.Tools.Search.MailQuery query = null;
                    ImapPageInfo pageInfo;
                    // The date filter applies only when it is enabled and both dates are set;
                    // otherwise the listing is unfiltered.
                    if (viewModel.IsDateFilterChecked && viewModel.StartDate.HasValue && viewModel.EndDate.HasValue)
                    {
                        var builder = new Aspose.Email.Clients.Imap.ImapQueryBuilder();
                        var startDate = viewModel.StartDate.Value.Date;
                        // Adding one day to the end date makes the whole end day count, because
                        // Before excludes everything from the next midnight on.
                        var endDate = viewModel.EndDate.Value.Date.AddDays(1);

                        // Folders whose name contains "Sent", in any case, are filtered by the
                        // message's sent date. All other folders are filtered by the server's
                        // internal arrival date.
                        if (node.Name.Contains("Sent", StringComparison.OrdinalIgnoreCase))
                        {
                            builder.SentDate.Since(startDate);
                            builder.SentDate.Before(endDate);
                        }
                        else
                        {
                            builder.InternalDate.Since(startDate);
                            builder.InternalDate.Before(endDate);
                        }
                        query = builder.GetQuery();
                        // Page offsets start at zero, and later pages reuse the same query object.
                        pageInfo = App.ImapClient.ListMessagesByPage(query, new PageInfo(itemsPerPage, 0), settings);
                    }
                    else
                    {
                        pageInfo = App.ImapClient.ListMessagesByPage(itemsPerPage, 0, settings);
                    }

                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                    {
                        // The bar is reset for each folder, so it shows progress within the
                        // current folder, not across the whole export. In demo mode the maximum is
                        // capped at 20: a folder of 57 messages shows 20, while a folder of 12
                        // shows 12.
                        viewModel.ProgressMaximum = App.IsDemo && pageInfo.TotalCount >= 20 ? 20 : pageInfo.TotalCount;
                        viewModel.ProgressValue = 0;
                    }, Avalonia.Threading.DispatcherPriority.Background);

                    int processed = 0;
                    do
                    {
                        // The demo limit counts only messages exported from this folder, since
                        // count is local to this call. Each folder can therefore add up to 20.
                        if (App.IsDemo && count >= 20) break;
                        token.ThrowIfCancellationRequested();

                        // An empty page ends the folder, for example when the date filter matches
                        // nothing.
                        if (pageInfo.Items.Count == 0) break;
                        // Fetch all messages in one call
                        var messageInfos = pageInfo.Items;
                        // The fetch below takes sequence numbers, which only mean something for
                        // the folder selected above on the same client.
                        int[] sequenceNumbers = messageInfos.Select(mi => mi.SequenceNumber).ToArray();

                        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            // The label shows the message range of the current page. For example,
                            // page offset 1 with 100 messages per page and a full page reads
                            // "Inbox (101 - 200)".
                            viewModel.CurrentFolderName = $"{node.Name} ({pageInfo.PageOffset * itemsPerPage + 1} - {pageInfo.PageOffset * itemsPerPage + pageInfo.Items.Count}): Downloading Messages...";

                        });


                        // A single call fetches the whole page, so up to one batch of messages is
                        // held at a time.
                        var messages = App.ImapClient.FetchMessages(sequenceNumbers);

                        if (messages.Count > 0)
                        {
                            foreach (var msg in messages)
                            {
                                token.ThrowIfCancellationRequested();
                                // Checked again for each message, so the demo cap of 20 holds even
                                // when a page has more messages.
                                if (App.IsDemo && count >= 20) break;

                                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    viewModel.CurrentFolderName = node.Name + "/" + (msg.Subject ?? "no subject");

                                }, Avalonia.Threading.DispatcherPriority.Background);


                                try
                                {
                                    // Each fetched message is converted to a MAPI message because
                                    // ExportMessage builds the name and saves the file from the
                                    // MAPI form.
                                    var m = MapiMessage.FromMailMessage(msg);
                                    await ExportMessage(m, exportFolder, viewModel.ExportFormat, viewModel.NamingConvention);
                                    count++;
                                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        viewModel.ProgressValue++;
                                    }, Avalonia.Threading.DispatcherPriority.Background);


                                }
                                catch
                                {
                                    // A failed conversion or save only raises the failure count in
                                    // the summary line. The message is not retried, and its error
                                    // text is not logged.
                                    failed++;
                                }
                                // processed counts attempts, failures included, so a page of
                                // failing messages still moves the loop toward its end.
                                processed++;
                            }
                        }
                        else
                        {
                            break;
                        }

                        // Paging stops at the last page, or once as many messages have been
                        // attempted as the folder holds.
                        if (pageInfo.LastPage || processed >= itemCount)
                            break;

                        // Handle the next page
                        if (App.IsDemo)
                        {
                            // Demo mode never lists a second page; a null page ends the do-while
                            // loop.
                            pageInfo = null;
                        }
                        else
                        {
                            try
                            {
                                if (query != null)
                                {
                                    // The next offset comes from the page just handled, so pages
                                    // are read in order.
                                    pageInfo = App.ImapClient.ListMessagesByPage(query, new PageInfo(itemsPerPage, pageInfo.NextPage.PageOffset), settings);
                                }
                                else
                                {
                                    pageInfo = App.ImapClient.ListMessagesByPage(itemsPerPage, pageInfo.NextPage.PageOffset, settings);
                                }
                                // Empties the previous batch once the next listing has succeeded.
                                messages.Clear();
                            }
                            catch (Exception ex)
                            {
                                using StreamWriter sw = new StreamWriter(LogFilePath, true);
                                sw.WriteLine($"{DateTime.Now} :: Paging Error: {ex.Message}");
                                // A paging failure keeps everything exported so far. The summary
                                // line and the subfolder recursion below still run.
                                break; // Stop paging on error
                            }
                        }

                    } while (pageInfo != null && processed < itemCount);
                }

                using (StreamWriter sw = new StreamWriter(LogFilePath, true))
                {
                    // One summary line per folder: count holds only successful saves, and failed
                    // holds only per-message failures.
                    sw.WriteLine($"{DateTime.Now}:: Folder : {node.Name}, Items: Exported Successfully: {count}, Failed: {failed}");
                }
                // Subfolders are written inside this folder's directory. Each recursive call is
                // awaited, so the tree is walked depth first with only one folder active at a
                // time.
                foreach (var childNode in node.Nodes)
                {
                    if (IsNodeChecked(childNode))
                        await ExportEmailsFromFolder(childNode, exportFolder, viewModel, token);
                }

            }
            catch (OperationCanceledException)
            {
                // Rethrown as it is, so the Task.Run and each recursive level pass the
                // cancellation up to ExportDataAsync.
                throw; // Ensure cancellation propagates upwards
            }
            catch (Exception ex)
            {
                failed++;
                // The folder's error is logged and not rethrown, so the caller moves on to the
                // next sibling. This folder's subfolders are skipped, because the recursion sits
                // inside the try.
                using (StreamWriter sw = new StreamWriter(LogFilePath, true))
                {
                    sw.WriteLine($"{DateTime.Now}:: Folder: {node.Name}, Message: {ex.Message}");
                }
            }
        });
    }

    /// <summary>
    /// Builds one PST file for each checked top-level node and fills it with that node's checked
    /// folders through ExportMessagesFromFolder. A failure on one node is logged, and the loop
    /// moves on to the next node.
    /// </summary>
    private async Task ExportPstFile(string NordeLixDir, ExportProgressViewModel viewModel, CancellationToken token)
    {
        using (StreamWriter sw = new StreamWriter(LogFilePath, true))
        {
            sw.WriteLine(DateTime.Now.ToString() + ":: [ Export Format:" + viewModel.ExportFormat + " ]");
        }

        foreach (var node in viewModel.Nodes)
        {
            if (IsNodeChecked(node))
            {
                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    viewModel.ExportCompleted = "Processing: " + Path.GetFileName(node.Name);
                }, Avalonia.Threading.DispatcherPriority.Background);

                using (StreamWriter sw = new StreamWriter(LogFilePath, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export For:" + Path.GetFileName(node.Name) + " ]");
                }
                try
                {

                    string timestamp = DateTime.Now.ToString("yyMMdd_HHmmss");
                    // The file name is the node name without its extension plus a yyMMdd_HHmmss
                    // stamp, so repeated exports of the same source give separate files. If two
                    // start in the same second, FileMode.Create overwrites the earlier file.
                    string pstFile = Path.Combine(NordeLixDir, Path.GetFileNameWithoutExtension(node.Name) + $"_{timestamp}" + ".pst");

                    using var dstStream = new FileStream(pstFile, FileMode.Create, FileAccess.ReadWrite, FileShare.None);
                    // The PST is written straight into the stream in Unicode format. Both using
                    // declarations dispose at the end of this try block, after every folder of the
                    // node has been added.
                    using var dstPST = PersonalStorage.Create(dstStream, FileFormatVersion.Unicode);

                    // The node's top-level folders are added directly under the PST root folder.
                    foreach (var nd in node.Nodes)
                    {
                        // Checked before each folder, so a cancel stops the node without starting
                        // another IMAP folder.
                        if (token.IsCancellationRequested)
                        {
                            token.ThrowIfCancellationRequested();
                        }
                        if (IsNodeChecked(nd))
                            await ExportMessagesFromFolder(nd, dstPST.RootFolder, viewModel, token);
                    }

                }
                catch (OperationCanceledException)
                {
                    // Rethrows only when this export's token is cancelled. An
                    // OperationCanceledException from any other source is absorbed here, and the
                    // loop goes on to the next node.
                    token.ThrowIfCancellationRequested();
                }
                catch (Exception ex)
                {
                    // An error while creating or filling this node's PST is logged with the node's
                    // File value, and the next node is still processed.
                    using (StreamWriter sw = new StreamWriter(LogFilePath, true))
                    {
                        sw.WriteLine(DateTime.Now.ToString() + "::  File : " + node.File + ", Error : " + ex.Message);
                    }
                }
            }
        }
    }
    /// <summary>
    /// Copies one folder into the PST under parentFolder, then recurses into its checked children
    /// beneath the new subfolder. The whole body runs on a pool thread. Every exception other than
    /// cancellation is caught without a log line, so an error ends this folder and its subtree
    /// while sibling folders continue.
    /// </summary>
    private async Task ExportMessagesFromFolder(TreeNode node, FolderInfo parentFolder, ExportProgressViewModel viewModel, CancellationToken token)
    {
        int msgCount = 0, skipped = 0, failed = 0;
        if (IsNodeChecked(node))
        {

            // Run folder processing in a background thread
            await Task.Run(async () =>
            {
                try
                {
                    // An existing subfolder with the same name is reused rather than added again,
                    // so two tree nodes with one name under the same parent merge into one PST
                    // folder.
                    FolderInfo destinationFolder = parentFolder.GetSubFolder(node.Name);
                    if (destinationFolder == null)
                    {
                        // The subfolder is created even when only a descendant is checked, so the
                        // children keep their path.
                        destinationFolder = parentFolder.AddSubFolder(node.Name);
                    }

                    ImapFolderInfo folderInfo = App.ImapClient.GetFolderInfo(node.EntryIdString);
                    if (node.IsChecked)
                    {

                        using (StreamWriter sw = new StreamWriter(LogFilePath, true))
                        {
                            sw.WriteLine($"{DateTime.Now}:: [ Exporting: {node.Name} ]");

                        }
                        int itemCount = folderInfo.TotalMessageCount;

                        if (itemCount > 0)
                        {
                            token.ThrowIfCancellationRequested();

                            App.ImapClient.SelectFolder(folderInfo.Name);
                            int itemsPerPage = Math.Min(itemCount, viewModel.BatchSize);
                            // In demo mode pages are also limited to 20 messages, matching the
                            // 20-message cap below.
                            itemsPerPage = App.IsDemo ? Math.Min(20, itemsPerPage) : itemsPerPage;
                            var settings = new PageSettings();
                            Aspose.Email.Tools.Search.MailQuery query = null;
                            ImapPageInfo pageInfo;
                            if (viewModel.IsDateFilterChecked && viewModel.StartDate.HasValue && viewModel.EndDate.HasValue)
                            {
                                var builder = new Aspose.Email.Clients.Imap.ImapQueryBuilder();
                                var startDate = viewModel.StartDate.Value.Date;
                                var endDate = viewModel.EndDate.Value.Date.AddDays(1);

                                if (node.Name.Contains("Sent", StringComparison.OrdinalIgnoreCase))
                                {
                                    builder.SentDate.Since(startDate);
                                    builder.SentDate.Before(endDate);
                                }
                                else
                                {
                                    builder.InternalDate.Since(startDate);
                                    builder.InternalDate.Before(endDate);
                                }
                                query = builder.GetQuery();
                                pageInfo = App.ImapClient.ListMessagesByPage(query, new PageInfo(itemsPerPage, 0), settings);
                            }
                            else
                            {
                                pageInfo = App.ImapClient.ListMessagesByPage(itemsPerPage, 0, settings);
                            }

                            int processed = 0;
                            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                // The same per-folder progress scale as the file exporter, capped
                                // at 20 in demo mode.
                                viewModel.ProgressMaximum = App.IsDemo && pageInfo.TotalCount >= 20 ? 20 : pageInfo.TotalCount;
                                viewModel.ProgressValue = 0;
                            }, Avalonia.Threading.DispatcherPriority.Background);

                            do
                            {


                                if (token.IsCancellationRequested)
                                {
                                    token.ThrowIfCancellationRequested();
                                }

                                // An empty page ends the folder, for example when a date filter
                                // has no matches.
                                if (pageInfo.Items.Count == 0) break;


                                // Fetch all messages in one call
                                var messageInfos = pageInfo.Items;
                                int[] sequenceNumbers = messageInfos.Select(mi => mi.SequenceNumber).ToArray();

                                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    viewModel.CurrentFolderName = $"{node.Name} ({pageInfo.PageOffset * itemsPerPage + 1} - {pageInfo.PageOffset * itemsPerPage + pageInfo.Items.Count}): Downloading Messages...";

                                });

                                var messages = App.ImapClient.FetchMessages(sequenceNumbers);

                                foreach (var message in messages)
                                {
                                    // The demo cap counts only messages added to this folder,
                                    // since msgCount is local to this call.
                                    if (App.IsDemo && msgCount >= 20) break;

                                    try
                                    {
                                        token.ThrowIfCancellationRequested();
                                        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                        {
                                            viewModel.CurrentFolderName = node.Name + "/" + (message.Subject ?? "no subject");

                                        }, Avalonia.Threading.DispatcherPriority.Background);


                                        // A failure while converting or adding the message is
                                        // logged with its text and counted, and the loop goes on
                                        // to the next message.
                                        destinationFolder.AddMessage(MapiMessage.FromMailMessage(message));
                                        msgCount++;
                                        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                        {
                                            viewModel.ProgressValue++;

                                        }, Avalonia.Threading.DispatcherPriority.Background);


                                    }
                                    catch (OperationCanceledException)
                                    {
                                        // Cancellation is rethrown so it is not counted as a
                                        // message failure.
                                        throw; // Ensure cancellation propagates upwards
                                    }
                                    catch (Exception ex)
                                    {
                                        failed++;
                                        using StreamWriter sw = new StreamWriter(LogFilePath, true);
                                        sw.WriteLine($"{DateTime.Now} :: Message: {ex.Message}");
                                    }
                                    // Counts every attempt, successful or not, so the end
                                    // condition is reached even when messages fail.
                                    processed++;
                                }

                                // Stops at the last page, or once as many messages have been
                                // attempted as the folder reported.
                                if (pageInfo.LastPage || processed >= itemCount)
                                    break;

                                // Handle the next page
                                if (App.IsDemo)
                                {
                                    // Demo mode handles only the first page.
                                    pageInfo = null;
                                }
                                else
                                {
                                    try
                                    {
                                        if (query != null)
                                        {
                                            pageInfo = App.ImapClient.ListMessagesByPage(query, new PageInfo(itemsPerPage, pageInfo.NextPage.PageOffset), settings);
                                        }
                                        else
                                        {
                                            pageInfo = App.ImapClient.ListMessagesByPage(itemsPerPage, pageInfo.NextPage.PageOffset, settings);
                                        }
                                        messages.Clear();
                                    }

                                    catch (Exception ex)
                                    {
                                        using StreamWriter sw = new StreamWriter(LogFilePath, true);
                                        sw.WriteLine($"{DateTime.Now} :: Paging Error: {ex.Message}");

                                        // Paging stops on a listing error. Messages already added
                                        // stay in the PST, and the summary is still logged.
                                        break; // Stop paging on error
                                    }
                                }

                            } while (pageInfo != null);

                        }

                        using StreamWriter sw1 = new StreamWriter(LogFilePath, true);
                        // Logged only for folders that are checked themselves, after their paging
                        // loop ends.
                        sw1.WriteLine(DateTime.Now.ToString() + "::  Folder : " + node.Name + ", Items: Exported Successfuly = " + msgCount + ", Skipped = " + skipped + ", Failed = " + failed);
                    }

                    // The recursion passes destinationFolder, so child folders nest under this one
                    // inside the PST.
                    if (node.Nodes.Count > 0)
                    {
                        foreach (var childNode in node.Nodes)
                        {
                            if (IsNodeChecked(childNode))
                                await ExportMessagesFromFolder(childNode, destinationFolder, viewModel, token);
                        }
                    }

                }
                catch (Exception ex) when (ex is not OperationCanceledException) { }
            });
        }
    }

    public async Task ExportToMbox(string nordeLixdir, ExportProgressViewModel viewModel, CancellationToken token)
    {
        foreach (var node in viewModel.Nodes)
        {
            if (IsNodeChecked(node))
            {
                // GetFileNameWithoutExtension removes both the directory and the extension from
                // node.File, so the export directory is named after the source file alone.
                string folderPath = Path.Combine(nordeLixdir, Path.GetFileNameWithoutExtension(node.File) + "_MBOX_Export");
                Directory.CreateDirectory(folderPath);

                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                {
                    viewModel.ExportCompleted = "Processing: " + Path.GetFileName(node.File);
                }, Avalonia.Threading.DispatcherPriority.Background);
                // Here the format line is written once per top-level node, while the other
                // exporters write it once per export.
                using (StreamWriter sw = new StreamWriter(LogFilePath, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + ":: [ Export Format:" + viewModel.ExportFormat + " ]");
                }
                using (StreamWriter sw = new StreamWriter(LogFilePath, true))
                {
                    sw.WriteLine(DateTime.Now.ToString() + ":: [ Starting Export For:" + Path.GetFileName(node.File) + " ]");
                }
                try
                {
                    if (viewModel.ExportFormat == "SeparateMBOX")
                    {
                        foreach (var nd in node.Nodes)
                        {
                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }
                            if (IsNodeChecked(nd))
                                await ExportFolderToMbox(nd, folderPath, viewModel, token);
                        }
                    }
                    else
                    {
                        // One writer is opened for the node and passed to every folder, so all of
                        // the node's folders land in one file in the order they are visited. The
                        // using declaration closes it when the try block ends.
                        string mboxFile = Path.Combine(folderPath, Path.GetFileNameWithoutExtension(node.File) + ".mbox");
                        using var writer = new MboxrdStorageWriter(mboxFile, false);

                        foreach (var nd in node.Nodes)
                        {
                            if (token.IsCancellationRequested)
                            {
                                token.ThrowIfCancellationRequested();
                            }
                            if (IsNodeChecked(nd))
                                await AppendFolderToSingleMbox(nd, writer, viewModel, token);
                        }
                    }



                }
                catch (OperationCanceledException)
                {
                    // As in the PST exporter, the exception is passed upward only when this
                    // export's token is cancelled.
                    token.ThrowIfCancellationRequested();
                }
                catch (Exception ex)
                {
                    using (StreamWriter sw = new StreamWriter(LogFilePath, true))
                    {
                        // A failure on one node is logged with its File value, and the remaining
                        // nodes still run.
                        sw.WriteLine(DateTime.Now.ToString() + "::  File : " + node.File + ", Error : " + ex.Message);
                    }
                }
            }
        }
    }

    // ────────────────────────────────────────────────────────────────────────────
    //  SEPARATE  MBOX  –  each folder ⇒ single <folder>.mbox inside hierarchy
    // ────────────────────────────────────────────────────────────────────────────
    public async Task ExportFolderToMbox(TreeNode node, string parentFolder, ExportProgressViewModel viewModel, CancellationToken token)
    {
        int msgCount = 0;
        int skipped = 0;
        int failed = 0;
        // Writes this folder's messages to "<name>.mbox" under parentFolder. When any child is
        // included, it also creates a sibling "<name>.sbd" directory for the subfolders and
        // recurses the same way, so the files mirror the folder tree. No try surrounds a single
        // message write, so one failing message ends the whole folder. That failure is logged, and
        // the folder's subfolders are skipped.
        await Task.Run(async () =>
        {
            if (IsNodeChecked(node))
            {
                try
                {

                    var imapFolderInfo = App.ImapClient.GetFolderInfo(node.EntryIdString);
                    int itemCount = imapFolderInfo.TotalMessageCount;

                    string mboxFile = Path.Combine(parentFolder, node.Name + ".mbox");
                    // The writer is created only for a folder that is checked itself. A folder
                    // included only through its children gets no mbox writer, and the using
                    // statement accepts the null.
                    using (var writer = node.IsChecked ? new MboxrdStorageWriter(mboxFile, false) : null)
                    {
                        if (node.IsChecked && itemCount > 0)
                        {
                            token.ThrowIfCancellationRequested();

                            App.ImapClient.SelectFolder(imapFolderInfo.Name);
                            // The page size is the batch size capped by the folder's total count,
                            // as in the other exporters.
                            int itemsPerPage = Math.Min(itemCount, viewModel.BatchSize);


                            var settings = new PageSettings();
                            Aspose.Email.Tools.Search.MailQuery query = null;
                            ImapPageInfo pageInfo;
                            if (viewModel.IsDateFilterChecked && viewModel.StartDate.HasValue && viewModel.EndDate.HasValue)
                            {
                                var builder = new Aspose.Email.Clients.Imap.ImapQueryBuilder();
                                var startDate = viewModel.StartDate.Value.Date;
                                var endDate = viewModel.EndDate.Value.Date.AddDays(1);

                                if (node.Name.Contains("Sent", StringComparison.OrdinalIgnoreCase))
                                {
                                    builder.SentDate.Since(startDate);
                                    builder.SentDate.Before(endDate);
                                }
                                else
                                {
                                    builder.InternalDate.Since(startDate);
                                    builder.InternalDate.Before(endDate);
                                }
                                query = builder.GetQuery();
                                pageInfo = App.ImapClient.ListMessagesByPage(query, new PageInfo(itemsPerPage, 0), settings);
                            }
                            else
                            {
                                pageInfo = App.ImapClient.ListMessagesByPage(itemsPerPage, 0, settings);
                            }

                            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                viewModel.ProgressMaximum = App.IsDemo && pageInfo.TotalCount >= 20 ? 20 : pageInfo.TotalCount;
                                viewModel.ProgressValue = 0;
                            }, Avalonia.Threading.DispatcherPriority.Background);


                            int processed = 0;
                            do
                            {
                                // The demo cap of 20 counts only this folder's messages, since
                                // msgCount is local to this call.
                                if (App.IsDemo && msgCount >= 20) break;

                                token.ThrowIfCancellationRequested();
                                // Fetch all messages in one call
                                var messageInfos = pageInfo.Items;
                                int[] sequenceNumbers = messageInfos.Select(mi => mi.SequenceNumber).ToArray();

                                await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                {
                                    viewModel.CurrentFolderName = $"{node.Name} ({pageInfo.PageOffset * itemsPerPage + 1} - { pageInfo.PageOffset * itemsPerPage + pageInfo.Items.Count}): Downloading Messages...";

                                });

                                var messages = App.ImapClient.FetchMessages(sequenceNumbers);
                                // A null or empty fetch writes nothing but still falls through to
                                // the paging checks.
                                if (messages != null && messages.Count > 0)
                                {
                                    foreach (var msg in messages)
                                    {
                                        if (App.IsDemo && msgCount >= 20) break;

                                        token.ThrowIfCancellationRequested();
                                        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                        {
                                            viewModel.CurrentFolderName = node.Name + "/" + (msg.Subject ?? "no subject");

                                        }, Avalonia.Threading.DispatcherPriority.Background);

                                        // writer cannot be null here, because this branch requires
                                        // node.IsChecked, the same condition that created it.
                                        writer.WriteMessage(msg);
                                        msgCount++;
                                        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                        {
                                            viewModel.ProgressValue++;
                                        }, Avalonia.Threading.DispatcherPriority.Background);

                                        // processed rises only for written messages, since a
                                        // failed write leaves the loop through the folder catch
                                        // below.
                                        processed++;
                                    }
                                }

                                if (pageInfo.LastPage || processed >= itemCount)
                                    break;

                                // Handle the next page
                                if (App.IsDemo)
                                {
                                    // Demo mode handles only the first page.
                                    pageInfo = null;
                                }
                                else
                                {
                                    try
                                    {
                                        if (query != null)
                                        {
                                            pageInfo = App.ImapClient.ListMessagesByPage(query, new PageInfo(itemsPerPage, pageInfo.NextPage.PageOffset), settings);
                                        }
                                        else
                                        {
                                            pageInfo = App.ImapClient.ListMessagesByPage(itemsPerPage, pageInfo.NextPage.PageOffset, settings);
                                        }
                                        messages.Clear();
                                    }

                                    catch (Exception ex)
                                    {
                                        using StreamWriter sw = new StreamWriter(LogFilePath, true);
                                        sw.WriteLine($"{DateTime.Now} :: Paging Error: {ex.Message}");
                                        // Messages already written stay in the file, and the
                                        // summary line below is still written.
                                        break; // Stop paging on error
                                    }
                                }

                            } while (pageInfo != null);

                        }

                        using StreamWriter sw1 = new StreamWriter(LogFilePath, true);
                        // Logged for every folder that gets this far, including folders included
                        // only through a descendant, whose counts are all zero.
                        sw1.WriteLine(DateTime.Now.ToString() + "::  Folder : " + node.Name + ", Items: Exported Successfuly = " + msgCount + ", Skipped = " + skipped + ", Failed = " + failed);
                    }
                    // The .sbd directory is created only when some child is included. Each child
                    // then decides at its own IsNodeChecked test whether to do any work.
                    if (node.Nodes.Any(IsNodeChecked))
                    {
                        string sbdFolder = Path.Combine(parentFolder, node.Name + ".sbd");
                        Directory.CreateDirectory(sbdFolder);
                        foreach (var childNode in node.Nodes)
                        {
                            await ExportFolderToMbox(childNode, Path.Combine(parentFolder, sbdFolder), viewModel, token);
                        }
                    }

                }
                catch (OperationCanceledException)
                {
                    // Cancellation is passed upward only when this export's token is set;
                    // otherwise it is absorbed like any other folder error.
                    token.ThrowIfCancellationRequested();
                }
                catch (Exception ex)
                {
                    failed++;
                    // The folder's error is logged without the folder's name, and its subfolders
                    // are skipped because the recursion lies inside this try.
                    using (StreamWriter sw = new StreamWriter(LogFilePath, true))
                    {
                        sw.WriteLine(DateTime.Now.ToString() + "::  Message: " + ex.Message);
                    }
                }
            }
        });
    }

    // ────────────────────────────────────────────────────────────────────────────
    //  SINGLE  MBOX  –  all folders appended into ONE  <rootFile>.mbox
    // ────────────────────────────────────────────────────────────────────────────
    public async Task AppendFolderToSingleMbox(TreeNode node, MboxrdStorageWriter writer, ExportProgressViewModel viewModel, CancellationToken token)
    {
        // Appends this folder's messages to the shared writer. Then, whatever happened to this
        // folder, it recurses into each included child with the same writer, so the whole tree
        // ends up in one mbox file in depth-first order. A parent included only through a
        // descendant adds no messages but still leads the walk down to that descendant.
        int msgCount = 0, skipped = 0, failed = 0;

        await Task.Run(async () =>
        {
            // Tests the folder's own box rather than IsNodeChecked, so messages are written only
            // for folders the user checked directly.
            if (node.IsChecked)
            {
                try
                {
                    var imapFolderInfo = App.ImapClient.GetFolderInfo(node.EntryIdString);
                    int itemCount = imapFolderInfo.TotalMessageCount;
                    if (itemCount > 0)
                    {
                        token.ThrowIfCancellationRequested();

                        App.ImapClient.SelectFolder(imapFolderInfo.Name);
                        int itemsPerPage = Math.Min(itemCount, viewModel.BatchSize);

                        var settings = new PageSettings();
                        Aspose.Email.Tools.Search.MailQuery query = null;
                        ImapPageInfo pageInfo;
                        if (viewModel.IsDateFilterChecked && viewModel.StartDate.HasValue && viewModel.EndDate.HasValue)
                        {
                            var builder = new Aspose.Email.Clients.Imap.ImapQueryBuilder();
                            var startDate = viewModel.StartDate.Value.Date;
                            var endDate = viewModel.EndDate.Value.Date.AddDays(1);

                            if (node.Name.Contains("Sent", StringComparison.OrdinalIgnoreCase))
                            {
                                builder.SentDate.Since(startDate);
                                builder.SentDate.Before(endDate);
                            }
                            else
                            {
                                builder.InternalDate.Since(startDate);
                                builder.InternalDate.Before(endDate);
                            }
                            query = builder.GetQuery();
                            pageInfo = App.ImapClient.ListMessagesByPage(query, new PageInfo(itemsPerPage, 0), settings);
                        }
                        else
                        {
                            pageInfo = App.ImapClient.ListMessagesByPage(itemsPerPage, 0, settings);
                        }

                        await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                        {
                            viewModel.ProgressMaximum = App.IsDemo && pageInfo.TotalCount >= 20 ? 20 : pageInfo.TotalCount;
                            viewModel.ProgressValue = 0;
                        }, Avalonia.Threading.DispatcherPriority.Background);

                        int processed = 0;
                        do
                        {
                            if (App.IsDemo && msgCount >= 20) break;
                            token.ThrowIfCancellationRequested();
                            // Fetch all messages in one call
                            var messageInfos = pageInfo.Items;

                            int[] sequenceNumbers = messageInfos.Select(mi => mi.SequenceNumber).ToArray();
                            await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                            {
                                viewModel.CurrentFolderName = $"{node.Name} ({pageInfo.PageOffset * itemsPerPage + 1} - { pageInfo.PageOffset * itemsPerPage + pageInfo.Items.Count}): Downloading Messages...";

                            });


                            var messages = App.ImapClient.FetchMessages(sequenceNumbers);

                            // A null or empty fetch adds nothing and goes on to the paging checks.
                            if (messages != null && messages.Count > 0)
                            {
                                foreach (var msg in messages)
                                {
                                    if (App.IsDemo && msgCount >= 20) break;

                                    token.ThrowIfCancellationRequested();
                                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        viewModel.CurrentFolderName = node.Name + "/" + (msg.Subject ?? "no subject");

                                    }, Avalonia.Threading.DispatcherPriority.Background);

                                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        viewModel.CurrentFolderName = node.Name + "/" + msg.Subject;

                                    }, Avalonia.Threading.DispatcherPriority.Background);

                                    // Messages from every folder go through the one writer, one
                                    // after another, and this code records no boundary between
                                    // folders.
                                    writer.WriteMessage(msg);
                                    msgCount++;
                                    await Avalonia.Threading.Dispatcher.UIThread.InvokeAsync(() =>
                                    {
                                        viewModel.ProgressValue++;
                                    }, Avalonia.Threading.DispatcherPriority.Background);

                                    processed++;
                                }
                            }

                            if (pageInfo.LastPage || processed >= itemCount)
                                break;

                            // Handle the next page
                            if (App.IsDemo)
                            {
                                // Demo mode handles only the first page.
                                pageInfo = null;
                            }
                            else
                            {
                                try
                                {
                                    if (query != null)
                                    {
                                        pageInfo = App.ImapClient.ListMessagesByPage(query, new PageInfo(itemsPerPage, pageInfo.NextPage.PageOffset), settings);
                                    }
                                    else
                                    {
                                        pageInfo = App.ImapClient.ListMessagesByPage(itemsPerPage, pageInfo.NextPage.PageOffset, settings);
                                    }
                                    messages.Clear();
                                }

                                catch (Exception ex)
                                {
                                    using StreamWriter sw = new StreamWriter(LogFilePath, true);
                                    sw.WriteLine($"{DateTime.Now} :: Paging Error: {ex.Message}");
                                    break; // Stop paging on error
                                }
                            }

                        } while (pageInfo != null);

                    }

                    using StreamWriter sw1 = new StreamWriter(LogFilePath, true);
                    // The summary is logged only when the folder's messages were handled without
                    // an exception, because it sits inside the try.
                    sw1.WriteLine(DateTime.Now.ToString() + "::  Folder : " + node.Name + ", Items: Exported Successfuly = " + msgCount + ", Skipped = " + skipped + ", Failed = " + failed);
                }
                catch (OperationCanceledException)
                {
                    // Cancellation is passed upward only when this export's token is set.
                    token.ThrowIfCancellationRequested();
                }
                catch (Exception ex)
                {
                    failed++;
                    // A folder error is logged, and the folder's children are still visited,
                    // because the recursion below sits outside this try.
                    using (StreamWriter sw = new StreamWriter(LogFilePath, true))
                    {
                        sw.WriteLine(DateTime.Now.ToString() + "::  Message: " + ex.Message);
                    }
                }
            }

            // Recursively append subfolder mail into the same file
            foreach (var childNode in node.Nodes)
            {
                // Each child is filtered with IsNodeChecked, so branches with nothing checked are
                // never entered.
                if (IsNodeChecked(childNode))
                    await AppendFolderToSingleMbox(childNode, writer, viewModel, token);
            }
        });
    }

    #region Private Functions
    /// <summary>
    /// Returns the given path when no file exists there. Otherwise it tries numbered names in the
    /// same directory until one is free. For example, if "Report.eml" exists, the result is "Report
    /// (1).eml". If "Report (1).eml" is passed and exists, its trailing "(1)" is read, counting
    /// goes on at 2 and the result is "Report (2).eml". A non-empty ext replaces the file's own
    /// extension in the returned name.
    /// </summary>
    private string AppendFileNumberIfExists(string file, string ext = "")
    {

        if (File.Exists(file))
        {
            string dir = Path.GetDirectoryName(file);
            string name = Path.GetFileNameWithoutExtension(file);
            string extension = string.IsNullOrEmpty(ext) ? Path.GetExtension(file) : ext;
            int fileNumber = 0;
            // The pattern matches only a number in parentheses at the very end of the name
            // (without its extension), so a number earlier in the name is left alone.
            Regex rx = new Regex(@"\(([0-9]+)\)$");
            Match match = rx.Match(name);
            string spaceSeparator = " ";
            if (match.Success)
            {
                // No separator is added, because removing "(n)" leaves the space that stood before
                // it.
                spaceSeparator = string.Empty;
                string number = match.Groups[1].Captures[0].Value;
                // A number too large for int makes int.Parse throw. From ExportEmailsFromFolder,
                // that surfaces as a per-message failure.
                fileNumber = int.Parse(number);
                // string.Replace removes every "(n)" with this number, not only the one at the
                // end.
                name = name.Replace("(" + number + ")", "");
            }
            do
            {
                // Counts up from the number found, or from zero, and stops at the first name that
                // no existing file uses.
                fileNumber++;
                file = Path.Combine(dir, $"{name}{spaceSeparator}({fileNumber}){extension}");
            }
            while (File.Exists(file));
        }

        return file;
    }
    /// <summary>
    /// True when the node or any descendant is checked. Any stops at the first checked child.
    /// Otherwise the whole subtree is walked, and this walk is repeated at each level of the
    /// recursive exporters.
    /// </summary>
    public bool IsNodeChecked(TreeNode treeNode)
    {
        return treeNode.IsChecked || treeNode.Nodes.Any(n => IsNodeChecked(n));
    }
    /// <summary>
    /// Saves one MAPI message as a file in folderPath. It builds the name from the naming
    /// convention, makes it unique with AppendFileNumberIfExists, and picks the save options from
    /// the lowercased format.
    /// </summary>
    private async Task ExportMessage(MapiMessage message, string folderPath, string exportFormat, string namingConvention)
    {
        // The subject is made safe for a file name and cut to 100 characters; an empty or
        // whitespace subject becomes "(no subject)".
        string fileName = SanitizeFileName(message.Subject);
        string extension = exportFormat.ToLower() ?? "";

        string filePath = fileName;
                string senderAddress = message.SenderEmailAddress;
                // A non-blank sender address is sanitized at its full length and put in brackets.
                // A blank one is bracketed as it is, so a null address gives "[]".
                string senderEmail = "[" + (string.IsNullOrWhiteSpace(senderAddress) ? senderAddress : SanitizeFileName(senderAddress, senderAddress.Length)) + "]";

        // Convention strings must match exactly. Date parts use DeliveryTime in the named pattern
        // inside parentheses; for example, "Subject+Date(YYYY-MM-DD)" gives "<subject>
        // (yyyy-MM-dd).<ext>".
        switch (namingConvention)
        {
            case "Subject":
                filePath = Path.Combine(folderPath, $"{fileName}.{extension}");
                break;
            case "Subject+Date(YYYY-MM-DD)":
                filePath = Path.Combine(folderPath, $"{fileName} ({message.DeliveryTime:yyyy-MM-dd}).{extension}");
                break;
            case "Subject+Date(DD-MM-YYYY)":
                        filePath = Path.Combine(folderPath, $"{fileName} ({message.DeliveryTime:dd-MM-yyyy}).{extension}");
                    break;
            case "Date(YYYY-MM-DD)+Subject":
                        filePath = Path.Combine(folderPath, $"({message.DeliveryTime:yyyy-MM-dd}) {fileName}.{extension}");
                        break;
            case "From+Subject+Date(DD-MM-YYYY)":
                filePath = Path.Combine(folderPath, $"{senderEmail} {fileName} ({message.DeliveryTime:dd-MM-yyyy}).{extension}");
                break;
            case "From+Subject+Date(YYYY-MM-DD)":
                filePath = Path.Combine(folderPath, $"{senderEmail} {fileName} ({message.DeliveryTime:yyyy-MM-dd}).{extension}");
                break;
            case "Date(DD-MM-YYYY)+From+Subject":
                        filePath = Path.Combine(folderPath, $"({message.DeliveryTime:dd-MM-yyyy}) {senderEmail} {fileName}.{extension}");
                break;
            case "Date(YYYY-MM-DD)+From+Subject":
                        filePath = Path.Combine(folderPath, $"({message.DeliveryTime:yyyy-MM-dd}) {senderEmail} {fileName}.{extension}");
                        break;
            default:
                // Any unrecognised convention falls back to a new GUID, which makes each such name
                // unique.
                filePath = Path.Combine(folderPath, $"{Guid.NewGuid()}.{extension}");
                break;
        }

        // The extension also chooses how the message is saved. "eml" and any value not matched
        // below are saved with the EML options under the format's own extension.
        switch (extension)
        {
            case "msg":
                message.Save(AppendFileNumberIfExists(filePath), Aspose.Email.SaveOptions.DefaultMsg);
                break;
            case "emlx":
                message.Save(AppendFileNumberIfExists(filePath), Aspose.Email.SaveOptions.DefaultEmlx);
                break;
            case "html":
                message.Save(AppendFileNumberIfExists(filePath), Aspose.Email.SaveOptions.DefaultHtml);
                break;
            case "mhtml":
                message.Save(AppendFileNumberIfExists(filePath), Aspose.Email.SaveOptions.DefaultMhtml);
                break;
            case "rtf":
                // Only the message's RTF body text is written to the file.
                await File.WriteAllTextAsync(AppendFileNumberIfExists(filePath), message.BodyRtf);
                break;
            default:
                message.Save(AppendFileNumberIfExists(filePath), Aspose.Email.SaveOptions.DefaultEml);
                break;
        }
    }
    /// <summary>
    /// Replaces each character that is invalid in a file name on the current platform with '_' and
    /// keeps at most maxLength characters. On Windows, where ':' and '/' are invalid, "Re: a/b"
    /// becomes "Re_ a_b".
    /// </summary>
    public static string SanitizeFileName(string subject, int maxLength = 100)
    {
        if (string.IsNullOrWhiteSpace(subject))
            return "(no subject)";

        return new string(subject.Select(c =>
            Path.GetInvalidFileNameChars().Contains(c) ? '_' : c
        ).Take(maxLength).ToArray());
    }
    /// <summary>
    /// Cancels without asking and leaves the window open. The exporter's next check throws, and
    /// ExportDataAsync then records Cancel and closes the window.
    /// </summary>
    private void AbortBtn_Click(object sender, Avalonia.Interactivity.RoutedEventArgs e)
    {
        if (DataContext is ExportProgressViewModel viewModel)
        {
            viewModel.IsCancelled = true;
            cts.Cancel();
        }
    }
    #endregion

}
