/*
 * Holds connection settings for a mailbox server, an optional proxy, and a validation status text
 * that starts as "Not Validated".
 */
namespace EvroFen.Models
{
    public class MailboxInfo
    {
        public string Server { get; set; }
        public int Port { get; set; }
        public bool UseProxy { get; set; }
        public string ProxyServer { get; set; }
        public int ProxyPort { get; set; }
        public string EmailAddress { get; set; }
        public string ValidateStatus { get; set; } = "Not Validated";
    }
}
