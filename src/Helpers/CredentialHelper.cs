using CredentialManagement;

namespace EvroFen.Helpers
{
    public static class CredentialHelper
    {
        // Build the credential target name for a username
        private static string GetCredentialTarget(string username) => $"EvroFen:{username}";

        // Save a username and password in the credential store
        public static void SaveCredential(string username, string password)
        {
            var credential = new Credential
            {
                Target = GetCredentialTarget(username),
                Username = username,
                Password = password,
                Type = CredentialType.Generic,
                PersistanceType = PersistanceType.LocalComputer
            };

            credential.Save();
        }

        // Retrieve a saved username and password
        public static (string Username, string Password)? GetCredential(string username)
        {
            var credential = new Credential
            {
                Target = GetCredentialTarget(username)
            };

            if (credential.Load())
            {
                return (credential.Username, credential.Password);
            }

            return null; // Return null if no credentials are found
        }

        // Delete a saved credential
        public static void DeleteCredential(string username)
        {
            var credential = new Credential
            {
                Target = GetCredentialTarget(username)
            };

            credential.Delete();
        }
    }
}
