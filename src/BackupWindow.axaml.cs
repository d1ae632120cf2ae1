/*
 * Window that loads its markup when constructed, lets the user move it by pressing on a border,
 * and closes from a button.
 */
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;

namespace EvroFen
{
    public partial class BackupWindow : Window
    {
        public BackupWindow()
        {
            InitializeComponent();
        }

        private void Border_PointerPressed(object? sender, PointerPressedEventArgs e)
        {
            // The move drag starts from the pointer press event itself.
            BeginMoveDrag(e);
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
