using Aspose.Email.Mapi;
using System.Diagnostics;

namespace EvroFen.Helpers
{
    public static class FileHelper
    {
        // Opens a URL, or a file, with the system's handler
        public static Task OpenUrl(string url)
        {
            try
            {
                Process.Start(new ProcessStartInfo
                {
                    FileName = url,
                    UseShellExecute = true
                });
            }
            catch (Exception)
            {
            }
            return Task.CompletedTask;
        }

        // Saves the attachment into a temporary folder and opens it
        public static async Task SaveAndOpenAttachment(MapiAttachment attachment)
        {
            var folder = Path.Combine(Path.GetTempPath(), "NordeLix IMAP Backup Tool");
            Directory.CreateDirectory(folder);
            var filePath = Path.Combine(folder, Path.GetFileName(attachment.LongFileName ?? attachment.FileName));
            await using (var stream = File.Create(filePath))
            {
                attachment.Save(stream);
            }
            await OpenUrl(filePath);
        }
    }
}
