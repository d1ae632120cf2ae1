/*
 * Restarts the running app by launching its own executable again through the shell and then
 * shutting down the current instance. The path comes from the main module on Windows and from the
 * process path on Linux or macOS. The shutdown only happens under a classic desktop lifetime,
 * which is looked up on Application.Current rather than on the passed application.
 */
using Avalonia;
using Avalonia.Controls.ApplicationLifetimes;
using System;
using System.Diagnostics;

namespace EvroFen.Helpers
{
    public static class ApplicationExtension
    {
        public static void Restart(this Application application)
        {
            var currentExecutable = application.GetExecutablePath();
            // The new instance is started before the old one shuts down, so for a moment both
            // processes run.
            Process.Start(new ProcessStartInfo { FileName = currentExecutable, UseShellExecute = true });
            // Close the current application
            if (Avalonia.Application.Current!.ApplicationLifetime is IClassicDesktopStyleApplicationLifetime classicDesktop)
            {
                classicDesktop.Shutdown();
            }
        }
        public static string GetExecutablePath(this Application application)
        {
            string exePath = string.Empty;

            // On any platform other than Windows, Linux or macOS, the method returns an empty
            // string.
            if (OperatingSystem.IsWindows())
            {
                // Windows
                exePath = Process.GetCurrentProcess().MainModule!.FileName!;
            }
            else if (OperatingSystem.IsLinux() || OperatingSystem.IsMacOS())
            {
                // Linux/macOS
                exePath = Environment.ProcessPath!; // .NET 5+
            }

            return exePath;
        }      
    }
}
