using Aspose.Email.Mapi;
using Aspose.Email.Storage.Pst;
using EvroFen.Models;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Linq;
using System.Text.RegularExpressions;

namespace EvroFen.Helpers
{
    public static class PSTHelper
    {
        public static async Task<TreeNode> PopulateTreeAsync(string PSTFilePath, IEnumerable<FolderInfo> folders)
        {
            TreeNode RootNode = new TreeNode(Path.GetFileNameWithoutExtension(PSTFilePath), PSTFilePath, "", 0, "FolderRegular", false, false);

            using (FileStream stream = new FileStream(PSTFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var PST = await Task.Run(() => PersonalStorage.FromStream(stream)))
            {

                foreach (var folderInfo in folders)
                {
                    var folderInfoSingle = PST.GetFolderById(folderInfo.EntryIdString);

                    RootNode.Nodes.Add(await CreateDirectoryNodeAsync(folderInfoSingle, PSTFilePath));
                }
            }

            return RootNode;
        }

        public static async Task<TreeNode> CreateDirectoryNodeAsync(FolderInfo folderInfo, string pstFilePath)
        {
            TreeNode directoryNode = new TreeNode();

            try
            {
                var imageType = "FolderRegular";
                switch (folderInfo.DisplayName)
                {
                    case "Inbox":
                        imageType = "MailInboxRegular";
                        break;
                    case "Sent":
                        imageType = "SendRegular";
                        break;
                    case "Sent Items":
                        imageType = "SendRegular";
                        break;
                    case "Outbox":
                        imageType = "MailOutboxRegular";
                        break;
                    case "Drafts":
                        imageType = "DraftsRegular";
                        break;
                    case "Deleted Items":
                        imageType = "DeleteRegular";
                        break;
                    case "Junk E-mail":
                        imageType = "FolderJunkRegular";
                        break;

                    case "Contacts":
                        imageType = "ContactsRegular";
                        break;

                    case "Calendar":
                        imageType = "CalendarRegular";
                        break;
                    case "Tasks":
                        imageType = "TaskListRegular";
                        break;
                    case "Notes":
                        imageType = "NoteRegular";
                        break;
                    case "Journals":
                        imageType = "NotebookRegular";
                        break;

                    default:
                        imageType = "FolderRegular";
                        break;
                }

                directoryNode = new TreeNode(folderInfo.DisplayName, pstFilePath, folderInfo.EntryIdString, folderInfo.ContentCount, imageType, true, true);

                if (folderInfo.HasSubFolders)
                {
                    foreach (var subFolder in folderInfo.GetSubFolders() as List<FolderInfo>)
                    {
                        directoryNode.Nodes.Add(await CreateDirectoryNodeAsync(subFolder, pstFilePath));
                    }
                }
            }
            catch (Exception)
            {

            }

            return directoryNode;
        } 
        
        public static async Task<Dictionary<string, List<MapiCalendar>>> FetchCalendarItemsForDateAsync(string pstFilePath, string entryIdString)
        {
            var calendarItems = new Dictionary<string, List<MapiCalendar>>();
            
            using (FileStream stream = new FileStream(pstFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var pst = await Task.Run(() => PersonalStorage.FromStream(stream)))
            {
                var folder = pst.GetFolderById(entryIdString);
                var allMessages = folder.EnumerateMapiMessages();

                foreach (MapiMessage message in allMessages)
                {
                    if (message.ToMapiMessageItem() is not MapiCalendar msg)
                        continue;
                    string dateKey = msg.StartDate.ToString("d-MM-yy");
                    if (!calendarItems.ContainsKey(dateKey))
                    {
                        calendarItems[dateKey] = new List<MapiCalendar>();
                    }
                    calendarItems[dateKey].Add(msg);
                }
            }

            return calendarItems;
        }

        public static string ConvertToDarkTheme(string html, string backgroundColor, string foregroundColor, string borderColor)
        {
            // Check for null or empty html and return a default dark-themed HTML
            if (string.IsNullOrEmpty(html))
            {
                return $"<html><body style=\"background-color: {backgroundColor};\"></body></html>";
            }

            // Validate input colors
            if (string.IsNullOrEmpty(backgroundColor) || string.IsNullOrEmpty(foregroundColor) || string.IsNullOrEmpty(borderColor))
            {
                throw new ArgumentException("Background, foreground, and border colors cannot be null or empty.");
            }

            // Normalize HTML: Ensure <html> and <body> tags exist
            bool hasHtmlTag = Regex.IsMatch(html, @"<html[^>]*>", RegexOptions.Compiled | RegexOptions.IgnoreCase);
            bool hasBodyTag = Regex.IsMatch(html, @"<body[^>]*>", RegexOptions.Compiled | RegexOptions.IgnoreCase);

            if (!hasHtmlTag || !hasBodyTag)
            {
                html = "<html><body>" + html + "</body></html>";
            }

            // Replace or add background, color, and border styles in style attributes
            html = Regex.Replace(html, @"(?i)(<[^>]+style=[""'][^""']*?)background(?:-color)?:\s*[^;""']*(?:!important)?[^;""']*(?:;?)",
                                  $"$1background-color:{backgroundColor}!important;",
                                  RegexOptions.Compiled);
            html = Regex.Replace(html, @"(?i)(<[^>]+style=[""'][^""']*?)color:\s*[^;""']*(?:!important)?[^;""']*(?:;?)",
                                  $"$1color:{foregroundColor}!important;",
                                  RegexOptions.Compiled);
            html = Regex.Replace(html, @"(?i)(<[^>]+style=[""'][^""']*?)border(?:-color)?:\s*[^;""']*(?:!important)?[^;""']*(?:;?)",
                                  $"$1border-color:{borderColor}!important;",
                                  RegexOptions.Compiled);

            // Replace inline bgcolor and color attributes
            html = Regex.Replace(html, @"(?i)(<[^>]+)(bgcolor=[""'][^""']*[""'])",
                                  $"$1style=\"background-color:{backgroundColor}!important;\"",
                                  RegexOptions.Compiled);
            html = Regex.Replace(html, @"(?i)(<[^>]+)(color=[""'][^""']*[""'])",
                                  $"$1style=\"color:{foregroundColor}!important;\"",
                                  RegexOptions.Compiled);

            // Process inline styles to remove or override conflicting properties
            html = Regex.Replace(html, @"(?i)(<[^>]+)(style=[""'][^""']*[""'])", match =>
            {
                var tag = match.Groups[1].Value;
                var styleAttr = match.Groups[2].Value;
                var styleContent = styleAttr.Substring(7, styleAttr.Length - 8); // Extract style content
                var styles = styleContent.Split(';');
                var newStyles = new List<string>();

                foreach (var style in styles)
                {
                    var parts = style.Split(':');
                    if (parts.Length == 2)
                    {
                        var property = parts[0].Trim().ToLower();
                        var value = parts[1].Trim();

                        if (property == "background-color" || property == "background")
                        {
                            newStyles.Add($"background-color:{backgroundColor}!important");
                        }
                        else if (property == "color")
                        {
                            newStyles.Add($"color:{foregroundColor}!important");
                        }
                        else if (property == "border-color" || property == "border")
                        {
                            newStyles.Add($"border-color:{borderColor}!important");
                        }
                        else
                        {
                            newStyles.Add(style);
                        }
                    }
                    else
                    {
                        newStyles.Add(style);
                    }
                }

                return $"{tag}style=\"{string.Join(";", newStyles)}\"";
            }, RegexOptions.Compiled);

            // Inject global dark-themed styles into the <head> section
            html = Regex.Replace(html, @"(?i)<head[^>]*>", match =>
                $"{match.Value}<style>body, table, td, tr, p, div, span, a, h1, h2, h3, h4, h5, h6 {{ background-color: {backgroundColor} !important; color: {foregroundColor} !important; border-color: {borderColor} !important; }}</style>", RegexOptions.Compiled);

            // Ensure <html> and <body> tags have dark-themed attributes
            html = Regex.Replace(html, @"(?i)(<html[^>]*)",
                                  $"$1 style=\"background-color: {backgroundColor} !important; color: {foregroundColor} !important; border-color: {borderColor} !important;\"",
                                  RegexOptions.Compiled);
            html = Regex.Replace(html, @"(?i)(<body[^>]*)",
                                  $"$1 style=\"background-color: {backgroundColor} !important; color: {foregroundColor} !important; border-color: {borderColor} !important;\"",
                                  RegexOptions.Compiled);

            // Ensure key HTML elements have the specified dark background color
            string tableTdTrStyle = $"style=\"background-color:{backgroundColor}!important;color:{foregroundColor}!important;border-color:{borderColor}!important;\"";

            html = Regex.Replace(html, @"(?i)(<table[^>]*)>", $"$1 {tableTdTrStyle}>", RegexOptions.Compiled);
            html = Regex.Replace(html, @"(?i)(<td[^>]*)>", $"$1 {tableTdTrStyle}>", RegexOptions.Compiled);
            html = Regex.Replace(html, @"(?i)(<tr[^>]*)>", $"$1 {tableTdTrStyle}>", RegexOptions.Compiled);

            // Ensure text elements have the specified foreground color
            html = Regex.Replace(html, @"(?i)(<h[1-6][^>]*)>",
                                  $"$1 style=\"color:{foregroundColor}!important;border-color:{borderColor}!important;\">",
                                  RegexOptions.Compiled);

            return html;
        }

        public static async Task<IEnumerable<MapiAttachment>> FetchAttachmentsAsync(string PSTFilePath, string entryId)
        {
            using (FileStream stream = new FileStream(PSTFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            {
                var attachmentList = new List<MapiAttachment>();

                using (var PST = await Task.Run(() => PersonalStorage.FromStream(stream)))
                {
                    var attachments = PST.ExtractAttachments(entryId);
                    if (attachments.Count != 0)
                    {
                        foreach (MapiAttachment attachment in attachments)
                        {
                            if (!string.IsNullOrEmpty(attachment.LongFileName))
                            {
                                if (!attachment.LongFileName.Contains(".msg"))
                                {
                                    if (attachment.IsInline)
                                        continue;

                                    attachmentList.Add(attachment);
                                }
                            }
                        }
                    }
                }

                return attachmentList;
            }
        }

        public static async Task<MapiMessage> FetchMessageAsync(string PSTFilePath, string entryId)
        {
            MapiMessage mapiMessage = null;
            using (FileStream stream = new FileStream(PSTFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var PST = await Task.Run(() => PersonalStorage.FromStream(stream)))
            {
                mapiMessage = PST.ExtractMessage(entryId);
            }
            return mapiMessage;
        }

        public static async Task<string> ChangePasswordAsync(string PSTFilePath, string password)
        {
            using (FileStream stream = new FileStream(PSTFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
            using (var PST = await Task.Run(() => PersonalStorage.FromStream(stream)))
            {
                var suffix = string.IsNullOrEmpty(password) ? "Removed" : "Reset";
                var destinationFileName = $"{Path.GetFileNameWithoutExtension(PSTFilePath)}_Password_{suffix}.pst";
                var destinationPath = Path.Combine(Path.GetDirectoryName(PSTFilePath), destinationFileName);

                destinationPath = await AppendFileNumberIfExists(destinationPath, ".pst");

                using (var newPST = await Task.Run(() => PersonalStorage.Create(destinationPath, FileFormatVersion.Unicode)))
                {
                    await CopyPSTFile(PST, newPST);
                    if (!string.IsNullOrEmpty(password))
                    {
                        newPST.Store.ChangePassword(password);
                    }
                }

                return Path.GetFileName(destinationPath);
            }
        }

        public static async Task CopyPSTFile(PersonalStorage srcPST, PersonalStorage destPST)
        {
            foreach (var srcFolder in srcPST.RootFolder.EnumerateFolders())
            {
                FolderInfo destFolder = null;

                if (srcFolder.DisplayName == "Deleted Items")
                {
                    destFolder = destPST.GetPredefinedFolder(StandardIpmFolder.DeletedItems);
                }
                else
                {
                    destFolder = destPST.RootFolder.AddSubFolder(srcFolder.DisplayName, srcFolder.ContainerClass);
                }

                await CopyFolder(srcFolder, destFolder);
            }
        }

        public static async Task CopyFolder(FolderInfo srcFolder, FolderInfo destFolder)
        {
            await Task.Run(() => destFolder.AddMessages(srcFolder.EnumerateMapiMessages()));

            if (srcFolder.HasSubFolders)
            {
                foreach (var childSrcFolder in srcFolder.EnumerateFolders())
                {
                    var childDestFolder = destFolder.AddSubFolder(childSrcFolder.DisplayName, childSrcFolder.ContainerClass);
                    await CopyFolder(childSrcFolder, childDestFolder);
                }
            }
        }

        public static async Task<string> AppendFileNumberIfExists(string file, string ext)
        {
            if (File.Exists(file))
            {
                var folderPath = Path.GetDirectoryName(file);
                var fileName = Path.GetFileNameWithoutExtension(file);
                var extension = string.Empty;

                if (ext == string.Empty)
                {
                    extension = Path.GetExtension(file);
                }
                else
                {
                    extension = ext;
                }

                int fileNumber = 0;

                Regex regex = new Regex(@"\(([0-9]+)\)$");
                Match match = regex.Match(fileName);
                string addSpace = " ";
                if (match.Success)
                {
                    addSpace = string.Empty;
                    string value = match.Groups[1].Captures[0].Value;
                    fileNumber = int.Parse(value);
                    fileName = fileName.Replace("(" + value + ")", "");
                }

                await Task.Run(() =>
                {
                    do
                    {
                        fileNumber++;
                        file = Path.Combine(folderPath, $"{fileName}{addSpace}({fileNumber}){extension}");
                    } while (File.Exists(file));
                });
            }
            return file;
        }
    }
}
