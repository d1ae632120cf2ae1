// Stand-in for Aspose.Email's MailMessage, MailAddress, SaveOptions and License: the message is MimeKit's MimeMessage.
using MimeKit;

namespace Aspose.Email;

public class MailMessage
{
    internal MailMessage(MimeMessage mime, bool isRead = false, DateTimeOffset? internalDate = null)
    {
        Mime = mime;
        IsRead = isRead;
        InternalDate = internalDate;
    }

    internal MimeMessage Mime { get; }
    internal bool IsRead { get; }
    internal DateTimeOffset? InternalDate { get; }
    public string Subject => Mime.Subject;
}

public class MailAddress
{
    public MailAddress(string address, string displayName)
    {
        Address = address;
        DisplayName = displayName;
    }

    public string Address { get; }
    public string DisplayName { get; }
}

public class MailAddressCollection : List<MailAddress>
{
}

public class SaveOptions
{
    internal enum Kind { Eml, Emlx, Msg, Oft, Html, Mhtml }

    private SaveOptions(Kind format) => Format = format;

    internal Kind Format { get; }
    public static SaveOptions DefaultEml { get; } = new(Kind.Eml);
    public static SaveOptions DefaultEmlx { get; } = new(Kind.Emlx);
    public static SaveOptions DefaultMsg { get; } = new(Kind.Msg);
    public static SaveOptions DefaultMsgUnicode { get; } = new(Kind.Msg);
    public static SaveOptions DefaultOft { get; } = new(Kind.Oft);
    public static SaveOptions DefaultHtml { get; } = new(Kind.Html);
    public static SaveOptions DefaultMhtml { get; } = new(Kind.Mhtml);
}

// The product's own licence check is the one in force: this one takes the stream and checks nothing.
public class License
{
    public void SetLicense(Stream stream)
    {
    }
}
