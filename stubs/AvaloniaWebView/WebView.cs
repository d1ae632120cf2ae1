// Stand-in for the AvaloniaWebView package (not served): no browser engine is rebuilt here.
// WebView shows its HtmlContent as plain text; scripts are taken and not run.
using Avalonia;
using Avalonia.Controls;
using Avalonia.Media;
using WebViewCore.Configurations;
using WebViewCore.Events;

namespace AvaloniaWebView
{
    public static class AvaloniaWebViewBuilder
    {
        public static void Initialize(WebViewCreationProperties? properties) { }
    }

    public class WebView : Border
    {
        public static readonly StyledProperty<string?> HtmlContentProperty =
            AvaloniaProperty.Register<WebView, string?>(nameof(HtmlContent));

        private readonly TextBlock _text = new() { TextWrapping = TextWrapping.Wrap };

        public WebView()
        {
            Child = new ScrollViewer { Content = _text };
        }

        public string? HtmlContent
        {
            get => GetValue(HtmlContentProperty);
            set => SetValue(HtmlContentProperty, value);
        }

        public event EventHandler<WebViewUrlLoadingEventArg>? NavigationStarting;

        public Task<string?> ExecuteScriptAsync(string script)
        {
            return Task.FromResult<string?>(null);
        }

        protected override void OnPropertyChanged(AvaloniaPropertyChangedEventArgs change)
        {
            base.OnPropertyChanged(change);
            if (change.Property == HtmlContentProperty)
                _text.Text = HtmlContent;
        }
    }
}

namespace WebViewCore.Configurations
{
    public class WebViewCreationProperties { }
}

namespace WebViewCore.Events
{
    public class WebViewUrlLoadingEventArg : EventArgs
    {
        public object? RawArgs { get; set; }
        public bool Cancel { get; set; }
        public Uri? Url { get; set; }
    }
}
