using DnsClient;
using System.Net;

namespace EvroFen.Helpers
{
    public static class ImapServerFinder
    {
        // Name server to ask instead of the system's, as "address" or "address:port"
        public const string NameServerSetting = "NORDELIX_DNS_SERVER";

        // Finds the IMAP server of the e-mail's domain from its SRV records, else imap.<domain>
        public static async Task<string> FindImapServerAsync(string email)
        {
            var domain = email.Substring(email.LastIndexOf('@') + 1);
            var nameServer = Environment.GetEnvironmentVariable(NameServerSetting);
            var lookup = string.IsNullOrEmpty(nameServer)
                ? new LookupClient()
                : new LookupClient(IPEndPoint.TryParse(nameServer, out var endPoint) && endPoint.Port != 0
                    ? endPoint
                    : new IPEndPoint(IPAddress.Parse(nameServer), 53));

            foreach (var service in new[] { "_imaps._tcp.", "_imap._tcp." })
            {
                var result = await lookup.QueryAsync(service + domain, QueryType.SRV);
                var record = result.Answers.SrvRecords().OrderBy(r => r.Priority).FirstOrDefault();
                if (record != null && record.Target.Value != ".")
                {
                    return record.Target.Value.TrimEnd('.');
                }
            }

            var host = "imap." + domain;
            var addresses = await lookup.QueryAsync(host, QueryType.A);
            return addresses.Answers.ARecords().Any() ? host : null;
        }
    }
}
