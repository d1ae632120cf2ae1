// Stand-in for the file writers behind Aspose.Email's Save(..., SaveOptions): EML and MHTML through MimeKit,
// MSG and OFT through MsgKit, EMLX, HTML and RTF written here.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Aspose.Email.Mapi;
using MimeKit;

namespace Aspose.Email.Mime;

internal static class MessageWriter
{
    public static void Write(MapiMessage message, Stream stream, SaveOptions.Kind format)
    {
        switch (format)
        {
            case SaveOptions.Kind.Eml:
                message.Mime.WriteTo(stream);
                break;
            case SaveOptions.Kind.Emlx:
                WriteEmlx(message, stream);
                break;
            case SaveOptions.Kind.Msg:
                using (var eml = new MemoryStream())
                {
                    message.Mime.WriteTo(eml);
                    eml.Position = 0;
                    MsgKit.Converter.ConvertEmlToMsg(eml, stream);
                }
                break;
            case SaveOptions.Kind.Oft:
                WriteOft(message, stream);
                break;
            case SaveOptions.Kind.Html:
                var bytes = Encoding.UTF8.GetBytes(HtmlPage(message));
                stream.Write(bytes);
                break;
            case SaveOptions.Kind.Mhtml:
                WriteMhtml(message, stream);
                break;
        }
    }

    public static string ToRtf(string text)
    {
        var rtf = new StringBuilder(@"{\rtf1\ansi\ansicpg1252\deff0{\fonttbl{\f0 Calibri;}}\f0\fs22 ");
        foreach (var c in text.Replace("\r\n", "\n"))
        {
            rtf.Append(c switch
            {
                '\\' => @"\\",
                '{' => @"\{",
                '}' => @"\}",
                '\n' => "\\par\n",
                '\t' => @"\tab ",
                < (char)128 => c.ToString(),
                _ => $@"\u{(short)c}?",
            });
        }
        return rtf.Append('}').ToString();
    }

    // Apple Mail's format: the byte count of the message on a line, the message, then a property list.
    private static void WriteEmlx(MapiMessage message, Stream stream)
    {
        using var raw = new MemoryStream();
        message.Mime.WriteTo(new FormatOptions { NewLineFormat = NewLineFormat.Unix }, raw);
        var sent = message.Mime.Date.ToUnixTimeSeconds();
        var plist = $"""
            <?xml version="1.0" encoding="UTF-8"?>
            <!DOCTYPE plist PUBLIC "-//Apple//DTD PLIST 1.0//EN" "http://www.apple.com/DTDs/PropertyList-1.0.dtd">
            <plist version="1.0">
            <dict>
            	<key>date-sent</key>
            	<real>{sent}</real>
            	<key>flags</key>
            	<integer>{(int)(message.Flags & MapiMessageFlags.MSGFLAG_READ)}</integer>
            	<key>sender</key>
            	<string>{WebUtility.HtmlEncode(message.Mime.From.ToString())}</string>
            	<key>subject</key>
            	<string>{WebUtility.HtmlEncode(message.Subject)}</string>
            </dict>
            </plist>

            """;
        stream.Write(Encoding.ASCII.GetBytes(raw.Length + "\n"));
        raw.Position = 0;
        raw.CopyTo(stream);
        stream.Write(Encoding.UTF8.GetBytes(plist.ReplaceLineEndings("\n")));
    }

    // MsgKit has no template writer: an .oft is an unsent (draft) message, which MsgKit's Email writes.
    private static void WriteOft(MapiMessage message, Stream stream)
    {
        var mime = message.Mime;
        var from = mime.From.Mailboxes.FirstOrDefault();
        using var email = new MsgKit.Email(new MsgKit.Sender(from?.Address ?? "", from?.Name ?? ""), mime.Subject ?? "", true);
        foreach (var to in mime.To.Mailboxes)
            email.Recipients.AddTo(to.Address, to.Name ?? "");
        foreach (var cc in mime.Cc.Mailboxes)
            email.Recipients.AddCc(cc.Address, cc.Name ?? "");
        email.BodyText = message.Body;
        email.BodyHtml = message.BodyHtml;
        foreach (var attachment in message.Attachments)
        {
            var content = new MemoryStream();
            attachment.Save(content);
            content.Position = 0;
            email.Attachments.Add(content, attachment.FileName ?? attachment.ItemId, -1, attachment.IsInline, attachment.Entity.ContentId ?? "");
        }
        email.Save(stream);
    }

    private static void WriteMhtml(MapiMessage message, Stream stream)
    {
        var mime = message.Mime;
        var related = new MultipartRelated { Root = new TextPart("html") { Text = HtmlPage(message) } };
        foreach (var part in mime.BodyParts.OfType<MimePart>().Where(p => p.ContentId != null && p is not TextPart))
            related.Add(part);
        var document = new MimeMessage { Subject = mime.Subject, Date = mime.Date, Body = related };
        document.From.AddRange(mime.From);
        document.To.AddRange(mime.To);
        document.WriteTo(stream);
    }

    // The message's headers and body as one HTML page.
    private static string HtmlPage(MapiMessage message)
    {
        var mime = message.Mime;
        var page = new StringBuilder("<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><title>")
            .Append(WebUtility.HtmlEncode(mime.Subject)).Append("</title></head><body>\n<table>\n");
        void Row(string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                page.Append("<tr><th align=\"left\">").Append(name).Append(":</th><td>").Append(WebUtility.HtmlEncode(value)).Append("</td></tr>\n");
        }
        Row("From", mime.From.ToString());
        Row("Sent", mime.Date.ToString("f", CultureInfo.InvariantCulture));
        Row("To", mime.To.ToString());
        Row("Cc", mime.Cc.ToString());
        Row("Subject", mime.Subject);
        page.Append("</table>\n<hr>\n");
        if (message.BodyHtml is { } html)
        {
            var body = Regex.Match(html, @"<body[^>]*>(.*)</body>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            page.Append(body.Success ? body.Groups[1].Value : html);
        }
        else
        {
            page.Append("<pre>").Append(WebUtility.HtmlEncode(message.Body)).Append("</pre>");
        }
        return page.Append("\n</body></html>\n").ToString();
    }
}
