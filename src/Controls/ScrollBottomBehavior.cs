using Avalonia;
using Avalonia.Controls;
using Avalonia.Xaml.Interactivity;
using System.Windows.Input;

namespace EvroFen.Controls
{
    // Runs Command when the list is scrolled to the bottom
    public class ScrollBottomBehavior : StyledElementBehavior<ListBox>
    {
        public static readonly StyledProperty<ICommand> CommandProperty =
            AvaloniaProperty.Register<ScrollBottomBehavior, ICommand>(nameof(Command));

        public ICommand Command
        {
            get => GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        protected override void OnAttached()
        {
            base.OnAttached();
            AssociatedObject.AddHandler(ScrollViewer.ScrollChangedEvent, OnScrollChanged);
        }

        protected override void OnDetaching()
        {
            AssociatedObject.RemoveHandler(ScrollViewer.ScrollChangedEvent, OnScrollChanged);
            base.OnDetaching();
        }

        private void OnScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (e.Source is ScrollViewer scrollViewer && scrollViewer.Extent.Height > scrollViewer.Viewport.Height &&
                scrollViewer.Offset.Y + scrollViewer.Viewport.Height >= scrollViewer.Extent.Height - 1 &&
                Command?.CanExecute(null) == true)
            {
                Command.Execute(null);
            }
        }
    }
}
