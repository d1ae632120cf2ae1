// Stand-in for Aspose.Email's MapiMessage and MapiAttachment: a view of a MimeKit message; saving is in MessageWriter.
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Aspose.Email.Mime;
using MimeKit;

namespace Aspose.Email.Mapi;

[Flags]
public enum MapiMessageFlags
{
    MSGFLAG_READ = 0x1,
}

public interface IMapiMessageItem
{
}

public class MapiCalendar : IMapiMessageItem
{
    public DateTime StartDate { get; internal set; }
}

public class MapiMessage : IMapiMessageItem
{
    private MapiMessage(MailMessage message)
    {
        Message = message;
        Attachments = new MapiAttachmentCollection();
        foreach (var entity in Mime.BodyParts)
        {
            if (entity is MessagePart || entity is MimePart part && (part.IsAttachment || part.FileName != null || part.ContentId != null && part is not TextPart))
                Attachments.Add(new MapiAttachment(entity, Attachments.Count));
        }
    }

    internal MailMessage Message { get; }
    internal MimeMessage Mime => Message.Mime;

    public static MapiMessage FromMailMessage(MailMessage message) => new(message);

    public string SenderName => Mime.From.Mailboxes.FirstOrDefault()?.Name ?? "";
    public string SenderEmailAddress => Mime.From.Mailboxes.FirstOrDefault()?.Address ?? "";
    public string DisplayTo => string.Join("; ", Mime.To.Mailboxes.Select(m => string.IsNullOrEmpty(m.Name) ? m.Address : m.Name));
    public string Subject => Mime.Subject;
    public string Body => Mime.TextBody ?? (Mime.HtmlBody is { } html ? HtmlToText(html) : null);
    public string BodyHtml => Mime.HtmlBody;
    public string BodyRtf => MessageWriter.ToRtf(Body ?? "");
    public DateTime DeliveryTime => (Message.InternalDate ?? Mime.Date).LocalDateTime;
    public MapiMessageFlags Flags => Message.IsRead ? MapiMessageFlags.MSGFLAG_READ : 0;
    public MapiAttachmentCollection Attachments { get; }

    public void Save(string path, SaveOptions options)
    {
        using var stream = File.Create(path);
        Save(stream, options);
    }

    public void Save(Stream stream, SaveOptions options) => MessageWriter.Write(this, stream, options.Format);

    // A calendar item when the message carries a text/calendar part, else the message itself.
    public IMapiMessageItem ToMapiMessageItem()
    {
        var ics = Mime.BodyParts.OfType<TextPart>().FirstOrDefault(p => p.ContentType.IsMimeType("text", "calendar"))?.Text;
        var start = Regex.Match(ics ?? "", @"^DTSTART[^:\r\n]*:(\d{8}(T\d{6})?)", RegexOptions.Multiline);
        if (!start.Success)
            return this;
        return new MapiCalendar
        {
            StartDate = DateTime.ParseExact(start.Groups[1].Value, ["yyyyMMdd'T'HHmmss", "yyyyMMdd"], CultureInfo.InvariantCulture)
        };
    }

    private static string HtmlToText(string html)
    {
        html = Regex.Replace(html, @"<(script|style|head)\b.*?</\1\s*>", "", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        html = Regex.Replace(html, @"<br\s*/?>|</(p|div|tr|li|h\d)\s*>", "\n", RegexOptions.IgnoreCase);
        return WebUtility.HtmlDecode(Regex.Replace(html, "<[^>]*>", "")).Trim();
    }
}

public class MapiAttachmentCollection : List<MapiAttachment>
{
}

public class MapiAttachment
{
    internal MapiAttachment(MimeEntity entity, int index)
    {
        Entity = entity;
        LongFileName = entity is MessagePart message
            ? entity.ContentDisposition?.FileName ?? (message.Message?.Subject ?? "message") + ".eml"
            : ((MimePart)entity).FileName;
        ItemId = entity.ContentId ?? index.ToString(CultureInfo.InvariantCulture);
    }

    internal MimeEntity Entity { get; }
    public string FileName => LongFileName;
    public string LongFileName { get; }
    public string Extension => Path.GetExtension(LongFileName ?? "");
    public string ItemId { get; }
    public bool IsInline => Entity.ContentDisposition?.Disposition == ContentDisposition.Inline
        || Entity.ContentDisposition == null && Entity.ContentId != null;
    public string MimeTag => Entity.ContentType.MimeType;

    public void Save(Stream stream)
    {
        if (Entity is MessagePart message)
            message.Message.WriteTo(stream);
        else
            ((MimePart)Entity).Content.DecodeTo(stream);
    }
}
