/*
 * Loads this view's markup, then binds it to a new scheduler view model.
 */
namespace EvroFen.Views {
    using Avalonia.Controls;
    using EvroFen.ViewModels;

    public partial class SchedulerWindow : UserControl {
        public SchedulerWindow() {
            InitializeComponent(true);
            // Each view instance gets its own view model, so no state is shared.
            DataContext = new SchedulerViewModel();
        }
    }
}
