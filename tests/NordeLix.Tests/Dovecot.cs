using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace NordeLix.Tests;

// A dovecot IMAP server of the tests' own (Debian's dovecot-imapd, 2.3): 127.0.0.1 on a free port, plain login,
// users from a passwd-file, maildirs in a temporary folder, no delay after a failed login. Dispose stops it and deletes the folder.
public sealed class Dovecot : IDisposable
{
    private const UnixFileMode All = (UnixFileMode)0x1FF;
    private readonly string root = Directory.CreateTempSubdirectory("dovecot-").FullName;
    private readonly Dictionary<string, string> passwords = new();
    private readonly Process process;

    public Dovecot()
    {
        File.SetUnixFileMode(root, All);
        Directory.CreateDirectory(Path.Combine(root, "mail"));
        File.SetUnixFileMode(Path.Combine(root, "mail"), All);
        File.WriteAllText(PasswdFile, "");
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        Port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        var config = Path.Combine(root, "dovecot.conf");
        File.WriteAllText(config, $$"""
            base_dir = {{root}}/run
            state_dir = {{root}}/state
            log_path = {{root}}/dovecot.log
            protocols = imap
            listen = 127.0.0.1
            ssl = no
            disable_plaintext_auth = no
            auth_mechanisms = plain login
            auth_failure_delay = 0
            default_internal_user = dovecot
            default_login_user = dovenull
            mail_location = maildir:~/Maildir
            namespace inbox {
              inbox = yes
              separator = /
            }
            passdb {
              driver = passwd-file
              args = scheme=PLAIN username_format=%u {{PasswdFile}}
            }
            userdb {
              driver = passwd-file
              args = username_format=%u {{PasswdFile}}
            }
            service anvil {
              unix_listener anvil-auth-penalty {
                mode = 0
              }
            }
            service imap-login {
              inet_listener imap {
                address = 127.0.0.1
                port = {{Port}}
              }
              inet_listener imaps {
                port = 0
              }
            }
            """);
        process = Process.Start("dovecot", ["-F", "-c", config]);
        for (var started = Stopwatch.StartNew(); ; Thread.Sleep(100))
        {
            try
            {
                using var probe = new TcpClient("127.0.0.1", Port);
                return;
            }
            catch (SocketException) when (!process.HasExited && started.Elapsed < TimeSpan.FromSeconds(15))
            {
            }
            catch (SocketException)
            {
                var log = Path.Combine(root, "dovecot.log");
                throw new InvalidOperationException("dovecot did not start: " + (File.Exists(log) ? File.ReadAllText(log) : "no log"));
            }
        }
    }

    public string Host => "127.0.0.1";
    public int Port { get; }
    private string PasswdFile => Path.Combine(root, "passwd");

    // Mail processes run as nobody (65534), each user's mail in its own maildir.
    public void AddUser(string user, string password)
    {
        File.AppendAllText(PasswdFile, $"{user}:{{PLAIN}}{password}:65534:65534::{root}/mail/{user}::\n");
        passwords[user] = password;
    }

    // Appends the message to the user's folder ("INBOX", "Work/Sub"...), creating the folder and its parents if needed.
    public void Append(string user, string folder, MimeMessage message, MessageFlags flags = MessageFlags.None, DateTimeOffset? internalDate = null)
    {
        using var client = new ImapClient();
        client.Connect(Host, Port, SecureSocketOptions.None);
        client.Authenticate(user, passwords[user]);
        var target = client.GetFolder(client.PersonalNamespaces[0]);
        foreach (var name in folder.Split('/'))
        {
            target = target.GetSubfolders().FirstOrDefault(f => f.Name.Equals(name, StringComparison.OrdinalIgnoreCase))
                ?? target.Create(name, true);
        }
        target.Append(message, flags, internalDate ?? message.Date);
        client.Disconnect(true);
    }

    // SIGTERM lets dovecot stop and reap its own processes.
    public void Dispose()
    {
        using (var kill = Process.Start("kill", ["-TERM", process.Id.ToString()]))
            kill.WaitForExit();
        if (!process.WaitForExit(10000))
            process.Kill(true);
        process.WaitForExit();
        process.Dispose();
        Directory.Delete(root, true);
    }
}
