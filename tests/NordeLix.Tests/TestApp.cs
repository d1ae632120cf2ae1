using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Headless;
using EvroFen;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(NordeLix.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace NordeLix.Tests;

public static class TestApp
{
    // Settings and credentials go to a temporary home, never the user's
    [ModuleInitializer]
    internal static void UseTemporaryHome()
    {
        var home = Directory.CreateTempSubdirectory("nordelix-home").FullName;
        Environment.SetEnvironmentVariable("HOME", home);
        Environment.SetEnvironmentVariable("XDG_DATA_HOME", Directory.CreateDirectory(Path.Combine(home, ".local/share")).FullName);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Directory.CreateDirectory(Path.Combine(home, ".config")).FullName);
    }

    public static AppBuilder BuildAvaloniaApp() =>
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions());
}
