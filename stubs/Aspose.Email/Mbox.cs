// Stand-in for Aspose.Email's MboxrdStorageWriter: writes mboxrd ("From " separator lines, body lines
// matching ^>*From quoted with one more '>').
using System.Globalization;
using System.Text;
using System.Text.RegularExpressions;
using MimeKit;

namespace Aspose.Email.Storage.Mbox;

public class MboxrdStorageWriter : IDisposable
{
    private static readonly Regex FromLine = new("^(>*From )", RegexOptions.Multiline);
    private readonly Stream stream;

    public MboxrdStorageWriter(string path, bool append)
    {
        stream = new FileStream(path, append ? FileMode.Append : FileMode.Create, FileAccess.Write);
    }

    public void WriteMessage(MailMessage message)
    {
        var mime = message.Mime;
        var sender = mime.From.Mailboxes.FirstOrDefault()?.Address;
        var date = (message.InternalDate ?? mime.Date).UtcDateTime;
        var separator = string.Format(CultureInfo.InvariantCulture, "From {0} {1:ddd MMM} {2,2} {1:HH:mm:ss yyyy}\n",
            string.IsNullOrEmpty(sender) ? "MAILER-DAEMON" : sender, date, date.Day);
        using var raw = new MemoryStream();
        mime.WriteTo(new FormatOptions { NewLineFormat = NewLineFormat.Unix }, raw);
        // Latin-1 maps every byte to one char and back, so 8-bit content passes through unchanged.
        var text = FromLine.Replace(Encoding.Latin1.GetString(raw.GetBuffer(), 0, (int)raw.Length), ">$1");
        if (!text.EndsWith('\n'))
            text += "\n";
        stream.Write(Encoding.Latin1.GetBytes(separator + text + "\n"));
    }

    public void Dispose() => stream.Dispose();
}
