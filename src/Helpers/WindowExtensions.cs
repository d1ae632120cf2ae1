using Avalonia.Controls;
using Avalonia.Threading;
namespace EvroFen.Helpers
{
    public static class WindowExtensions
    {
        /// <summary>
        /// Closes the specified window after the given delay.
        /// </summary>
        /// <param name="window">The window to close.</param>
        /// <param name="delay">The delay before closing the window.</param>
        public static void CloseAfter(this Window window, TimeSpan delay)

        {
            var timer = new DispatcherTimer
            {
                Interval = delay
            };

            timer.Tick += (sender, e) =>
            {
                window.Close();
                timer.Stop();
            };

            timer.Start();
        }

        public static async Task CloseAfterAsync(this Window window, TimeSpan delay, CancellationToken cancellationToken = default)
        {
            try
            {
                await Task.Delay(delay, cancellationToken);
                await Dispatcher.UIThread.InvokeAsync(() => window.Close());
            }
            catch (TaskCanceledException)
            {
            }
        }
    }
}
