/*
 * Hosts a wizard in a window and closes the window with true when the wizard finishes or false
 * when it is cancelled, so a caller can tell the outcomes apart; the user can also drag the window
 * from a border or close it with a button.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using EvroFen.ViewModels;
using EvroFen.Views;
using EvroFen.Views.Controls;

namespace EvroFen
{
    public partial class WizardWindow : Window
    {
        public WizardWindow()
        {
            // This must run before the wizard lookup below, because the named control only exists
            // once the markup is loaded.
            InitializeComponent();

            // Find controls
            var wizard = this.FindControl<WizardControl>("Wizard");

            // Wizard finished/cancel
            wizard.WizardFinished += (_, _) => Close(true);
            wizard.WizardCancelled += (_, _) => Close(false);
        }

        private void Border_PointerPressed(object sender, PointerPressedEventArgs e)
        {
            BeginMoveDrag(e); // Start dragging the window
        }

        private void CloseButton_Click(object? sender, RoutedEventArgs e)
        {
            // Closes without a result, unlike the true or false that the wizard events pass.
            Close();
        }
    }
}
