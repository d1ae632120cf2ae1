using Avalonia.Platform;
using System;
using System.IO;
using System.Reflection;

namespace EvroFen.Helpers
{
    public static class ResourceHelper
    {
        public static Stream GetResourceStream(string resourcePath)
        {
            var assembly = Assembly.GetExecutingAssembly();
            var resourceName = assembly.GetName().Name.Replace(" ", "_") + "." + resourcePath.Replace("/", ".");
            return assembly.GetManifestResourceStream(resourceName);
        }

        public static Stream GetAssetStream(string uri)
        {
            return AssetLoader.Open(new Uri(uri));
        }
    }
}
