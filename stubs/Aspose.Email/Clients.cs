// Stand-in for Aspose.Email's client options (SecurityOptions, MultiConnectionMode) and for the EWS client type one property names.
namespace Aspose.Email.Clients
{
    // Auto: TLS on port 993, STARTTLS elsewhere when the server offers it (MailKit's SecureSocketOptions.Auto).
    public enum SecurityOptions
    {
        Auto,
    }

    // The client keeps one connection: Disable is what it does.
    public enum MultiConnectionMode
    {
        Disable,
    }
}

namespace Aspose.Email.Clients.Exchange.WebService
{
    public interface IEWSClient
    {
    }
}
