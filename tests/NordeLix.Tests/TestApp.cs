using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Platform;
using Avalonia.Headless;
using EvroFen;
using Xunit;

[assembly: AvaloniaTestApplication(typeof(NordeLix.Tests.TestApp))]
[assembly: CollectionBehavior(DisableTestParallelization = true)]
[assembly: AvaloniaTestIsolation(AvaloniaTestIsolationLevel.PerAssembly)]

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
        AppBuilder.Configure<App>().UseHeadless(new AvaloniaHeadlessPlatformOptions())
            .With<IStorageProviderFactory>(new PickerStub());

    // The app reaches the file pickers through App.TopLevel, which only the desktop start sets
    public static void UseTopLevel(TopLevel topLevel) =>
        typeof(App).GetProperty(nameof(App.TopLevel))!.SetValue(null, topLevel);
}
