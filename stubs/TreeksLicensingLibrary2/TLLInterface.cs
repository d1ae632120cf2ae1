// Stand-in for TreeksLicensingLibrary2 (licence manager, not served): no licence ever loads,
// every activation, online or offline, is refused; no key is made and no network is called.
using System.Security.Cryptography;
using System.Text;

namespace TreeksLicensingLibrary2
{
    public class License
    {
        internal License() { }
        public bool IsDemo { get; }
        public List<string> AllowedFeatures { get; } = new();
    }
}

namespace TreeksLicensingLibrary2.EasyIntegration
{
    public static class TLLIntegrationHelper
    {
        public const string InitChunk = "";
        public const string PublicKey = "";
    }

    public class TLLInterface
    {
        public TLLInterface(string initChunk, string publicKey) { }

        public License MyLicense => null;

        public string HardwareID
        {
            get
            {
                var id = File.Exists("/etc/machine-id") ? File.ReadAllText("/etc/machine-id").Trim() : Environment.MachineName;
                var hex = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(id)));
                return string.Join("-", Enumerable.Range(0, 5).Select(i => hex.Substring(i * 4, 4)));
            }
        }

        public bool ActivateOnline(string serialNumber, out string message)
        {
            message = "The licence server refused the activation of this serial number.";
            return false;
        }

        public bool ActivateOffline(string licenseFilePath, out string message)
        {
            message = "The licence file was refused: it holds no valid licence for this machine.";
            return false;
        }
    }
}
