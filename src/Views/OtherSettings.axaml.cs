/*
 * Builds a user control whose constructor only loads its markup-defined layout.
 */
using Avalonia.Controls;
using Avalonia.Input;
using EvroFen.ViewModels;

namespace EvroFen.Views
{
    public partial class OtherSettings : UserControl
    {
        public OtherSettings()
        {
            InitializeComponent();
        }
    }
}
