/*
 * Avalonia user control whose constructor only loads its layout from paired markup.
 */
using Avalonia.Controls;
using EvroFen.ViewModels;


namespace EvroFen.Views
{
    public partial class BackupDirectory : UserControl
    {
        
        public BackupDirectory()
        {
            InitializeComponent();
        }
    }
}
