/*
 * Avalonia user control whose constructor only loads its paired XAML markup.
 */
using Avalonia.Controls;
using EvroFen.ViewModels;

namespace EvroFen.Views;


public partial class FilterWindow : UserControl
{
    public FilterWindow()
    {
        InitializeComponent();
    }
}
