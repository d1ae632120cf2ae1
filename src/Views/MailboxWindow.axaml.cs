/*
 * Avalonia user control whose constructor builds its content from the paired XAML markup.
 */
using Avalonia.Controls;
using EvroFen.ViewModels;

namespace EvroFen.Views
{
    public partial class MailboxWindow : UserControl
    {
        public MailboxWindow()
        {
            // Named controls from the markup stay unset until this runs.
            InitializeComponent();
        }
    }
}
