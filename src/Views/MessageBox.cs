using Avalonia.Controls;
using Avalonia.Layout;
using Avalonia.Threading;

namespace EvroFen.Views
{
    // Small modal message window; callable from any thread.
    public class MessageBox : Window
    {
        public enum MessageBoxResult
        {
            Ok,
            Cancel
        }

        public MessageBoxResult Result { get; private set; } = MessageBoxResult.Cancel;

        private MessageBox(string message, string title, bool showCancel, string okText)
        {
            Title = title;
            SizeToContent = SizeToContent.WidthAndHeight;
            MaxWidth = 500;
            CanResize = false;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;

            var okButton = new Button { Content = okText, MinWidth = 80, HorizontalContentAlignment = HorizontalAlignment.Center };
            okButton.Click += (_, _) =>
            {
                Result = MessageBoxResult.Ok;
                Close();
            };
            var buttons = new StackPanel { Orientation = Orientation.Horizontal, Spacing = 10, HorizontalAlignment = HorizontalAlignment.Right };
            buttons.Children.Add(okButton);
            if (showCancel)
            {
                var cancelButton = new Button { Content = "Cancel", MinWidth = 80, HorizontalContentAlignment = HorizontalAlignment.Center };
                cancelButton.Click += (_, _) => Close();
                buttons.Children.Add(cancelButton);
            }

            var panel = new StackPanel { Margin = new Avalonia.Thickness(20), Spacing = 20 };
            panel.Children.Add(new TextBlock { Text = message, TextWrapping = Avalonia.Media.TextWrapping.Wrap });
            panel.Children.Add(buttons);
            Content = panel;
        }

        public static Task<MessageBoxResult> ShowAsync(Window owner, string message, string title, bool showCancel = false, string okText = "OK")
        {
            return Dispatcher.UIThread.InvokeAsync(async () =>
            {
                var messageBox = new MessageBox(message, title, showCancel, okText);
                if (owner != null)
                {
                    await messageBox.ShowDialog(owner);
                }
                else
                {
                    var closed = new TaskCompletionSource();
                    messageBox.Closed += (_, _) => closed.SetResult();
                    messageBox.Show();
                    await closed.Task;
                }
                return messageBox.Result;
            });
        }
    }
}
