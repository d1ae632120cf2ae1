// Stand-in for the CredentialManagement package (Windows credential store, not served):
// keeps each credential by target name in a file under the user's application-data folder.
using System.Text.Json;

namespace CredentialManagement
{
    public enum CredentialType { Generic }

    public enum PersistanceType { LocalComputer }

    public class Credential
    {
        public string Target { get; set; } = "";
        public string Username { get; set; } = "";
        public string Password { get; set; } = "";
        public CredentialType Type { get; set; }
        public PersistanceType PersistanceType { get; set; }

        private static string StorePath => Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CredentialManagement", "credentials.json");

        private static Dictionary<string, string[]> Read() => File.Exists(StorePath)
            ? JsonSerializer.Deserialize<Dictionary<string, string[]>>(File.ReadAllText(StorePath)) ?? new()
            : new();

        private static void Write(Dictionary<string, string[]> store)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(StorePath)!);
            File.WriteAllText(StorePath, JsonSerializer.Serialize(store));
        }

        public bool Save()
        {
            var store = Read();
            store[Target] = new[] { Username, Password };
            Write(store);
            return true;
        }

        public bool Load()
        {
            if (!Read().TryGetValue(Target, out var saved))
                return false;
            Username = saved[0];
            Password = saved[1];
            return true;
        }

        public bool Delete()
        {
            var store = Read();
            if (!store.Remove(Target))
                return false;
            Write(store);
            return true;
        }
    }
}
