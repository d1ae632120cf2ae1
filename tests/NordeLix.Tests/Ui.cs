using Avalonia.Controls;
using Avalonia.Headless;
using Avalonia.Threading;
using Avalonia.LogicalTree;
using EvroFen.Views;

namespace NordeLix.Tests;

// Helpers for driving windows in the headless UI tests
public static class Ui
{
    // Runs the UI thread until the condition holds, or fails after the timeout
    public static void WaitFor(Func<bool> condition, int seconds = 20, [System.Runtime.CompilerServices.CallerArgumentExpression(nameof(condition))] string what = null)
    {
        var until = DateTime.UtcNow.AddSeconds(seconds);
        while (!condition())
        {
            if (DateTime.UtcNow > until)
                throw new TimeoutException("not met in time: " + what);
            Dispatcher.UIThread.RunJobs();
            AvaloniaHeadlessPlatform.ForceRenderTimerTick();
            Thread.Sleep(10);
        }
        Dispatcher.UIThread.RunJobs();
    }

    // Waits for a window of type T owned by the owner (at any depth)
    public static T WaitForWindow<T>(Window owner, int seconds = 20) where T : Window
    {
        T found = null;
        WaitFor(() => (found = Owned(owner).OfType<T>().FirstOrDefault()) != null, seconds);
        return found;
    }

    private static IEnumerable<Window> Owned(Window owner) =>
        owner.OwnedWindows.SelectMany(w => Owned(w).Prepend(w));

    // Waits for a message box under the owner, answers it and returns its text
    public static string AnswerMessageBox(Window owner, bool ok = true, int seconds = 20)
    {
        var box = WaitForWindow<MessageBox>(owner, seconds);
        var text = string.Join("\n", box.GetLogicalDescendants().OfType<TextBlock>().Select(t => t.Text));
        var buttons = box.GetLogicalDescendants().OfType<Button>().ToList();
        (ok ? buttons.First() : buttons.Last()).RaiseEvent(new Avalonia.Interactivity.RoutedEventArgs(Button.ClickEvent));
        WaitFor(() => !owner.OwnedWindows.Contains(box) && !Owned(owner).Contains(box));
        return text;
    }

    public static T Find<T>(Control root, string name) where T : Control =>
        root.GetLogicalDescendants().OfType<T>().First(c => c.Name == name);
}
