using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Data.Core.Plugins;
using Avalonia.Markup.Xaml;
using EvroFen.Helpers;
using EvroFen.Services;
using EvroFen.ViewModels;
using EvroFen.Views;
using Microsoft.Extensions.DependencyInjection;
using System.Collections.Generic;
using Aspose.Email.Clients.Imap;
using AvaloniaWebView;
using WebViewCore.Configurations;
using Avalonia.Media;
using System;
using System.IO;


namespace EvroFen
{
    public partial class App : Application
    {
        public static TopLevel TopLevel { get; private set; }
        public static Dictionary<string, SolidColorBrush> ColorDictionary { get; private set; }
        public static bool IsDemo { get; set; }
        public static ImapClient ImapClient { get; set; }
        public override void Initialize()
        {
            // Set WebView2 user data folder BEFORE any WebView calls
            var webViewPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "NordeLix IMAP Backup Tool", "WebView2UserData");
            Directory.CreateDirectory(webViewPath);
            if (string.IsNullOrEmpty(Environment.GetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER")))
            {
                Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", webViewPath);
            }
            AvaloniaXamlLoader.Load(this);
        }
        public override void RegisterServices()
        {
            base.RegisterServices();
            AvaloniaWebViewBuilder.Initialize(default);
        }
        public override async void OnFrameworkInitializationCompleted()
        {
            var plugins = BindingPlugins.DataValidators;
            plugins.RemoveAt(0);

            Name = "NordeLix IMAP Backup Tool";
            var serviceCollection = new ServiceCollection();
            serviceCollection.AddTransient<MainWindowViewModel>();
            serviceCollection.AddTransient<MainViewModel>();
            serviceCollection.AddSingleton<IPSTDataService, PSTDataService>();
            serviceCollection.AddSingleton<ISettingsService,SettingsService>();


            var serviceProvider = serviceCollection.BuildServiceProvider();
            var viewModel = serviceProvider.GetRequiredService<MainWindowViewModel>();

            if (ApplicationLifetime is IClassicDesktopStyleApplicationLifetime desktop)
            {
                desktop.MainWindow = new MainWindow
                {
                    DataContext = viewModel,
                };

                TopLevel = TopLevel.GetTopLevel(desktop.MainWindow);
            }
            else if (ApplicationLifetime is ISingleViewApplicationLifetime singleViewPlatform)
            {
                singleViewPlatform.MainView = new MainWindow
                {
                    DataContext = viewModel
                };

                TopLevel = TopLevel.GetTopLevel(singleViewPlatform.MainView);
            }

            

            // Pre-Load colors
            ColorDictionary = await ColorHelper.GetSystemColorsAsync();

            base.OnFrameworkInitializationCompleted();
        }
    }
}
